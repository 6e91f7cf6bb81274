/*
 * Holds a proxy address and credentials, normalizing the address to an absolute URI string and
 * reporting whether one is set.
 */
using System;

namespace Telrino.Configuration
{
  public class WebProxy
  {
    public WebProxy() { }

    public WebProxy(string uri)
    {
      if (!string.IsNullOrEmpty(uri))
      {
        if (uri.IndexOf("://", StringComparison.Ordinal) < 0)
        {
          uri = "http://" + uri;
        }

        this.Uri = new Uri(uri).ToString();
      }
      else
      {
        this.Uri = uri != null ? uri.Trim() : null;
      }
    }

    public string Uri { get; set; }

    public string Username { get; set; }

    public string Password { get; set; }

    public bool IsConfigured
    {
      get
      {
        return !string.IsNullOrWhiteSpace(this.Uri);
      }
    }

    public override string ToString()
    {
      if (this.IsConfigured)
        return this.Uri;
      else
        return "None";
    }
  }
}
