/*
 * Holds a detector's icon as raw bytes together with its key.
 */
namespace Seldanor.View.Domain.Session
{
    public class Detector
    {
        public byte[] Icon;
        public string Key;
    }
}
