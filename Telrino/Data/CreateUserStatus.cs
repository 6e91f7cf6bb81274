/*
 * User-creation result codes: Success is 1 and each failure reason is negative.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Telrino.Data
{
    public enum CreateUserStatus {
        Success = 1,
        DuplicateUserName = -1,
        DuplicateEmail = -2,
        ProviderError = -3,
        InvalidEmail = -4,
        InvalidPassword = -5
    }
}
