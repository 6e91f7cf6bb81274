namespace Telrino.Classes.Logger
{
    /// <summary>
    /// Used to show legendary notations of 
    /// Error = Critical / Error exceptions originating from the local component only
    /// Warn = Critical / Error against the Web Service/Shipment Server - as well as Local Exceptions
    /// Info = Critical / Error exceptions this component originated or received. Data within Web services secure.
    /// Debug = Critical / Error exceptions in addition to full web service Requests/Response XML.
    /// </summary>
    public interface ISoapLogger
    {
        TelrinoLog Logger
        { get; set; }

        string Description
        { get; set; }

        LogLevel LogLevel
        { get; set; }
    }

    /// <summary>
    /// Used where the following modes are required for log writing
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Numeric order matters: all filtering compares these values as ints.
        /// </summary>
        Error = 0,      //CRITICAL or ERROR
        Warn = 1,       //CRITICAL, ERROR or WARN   
        Info = 2,       //CRITICAL, ERROR, WARN or INFO   
        Debug = 3       //CRITICAL, ERROR, WARN, DEBUG or INFO   
    }

    /// <summary>
    /// Which timings are recorded.
    /// </summary>
    public enum TimeStamps
    {
        None,
        All,
        TotalOnly
    }
}
