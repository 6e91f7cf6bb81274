/*
 * Transfer protocol choices, with None as zero for no transfer.
 */
namespace Telrino.Data
{
    public enum CommunicationType
    {
        None = 0,
        FTP = 1,
        SFTP = 2
    }
}
