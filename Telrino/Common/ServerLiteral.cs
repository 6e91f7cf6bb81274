namespace Telrino.Common
{
    /// <summary>
    /// The server literals read by GetServerLiteral and GetServerLiteralValue; each member's
    /// number is the @MessageID sent to the database.
    /// </summary>
    public enum ServerLiteral
    {
    }
}
