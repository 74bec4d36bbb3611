/*
 * States a download can be in: queued, in progress, done, cancelled, failed, or blocked by a full
 * disk.
 */
namespace Brarito.Pattern.Client.Models
{
    public enum DownloadState
    {
        InQueue,
        Downloading,
        Downloaded,
        Cancelled,
        Failed,
        DiskFull,
    }

}
