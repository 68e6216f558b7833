/* Stand-in for UnityEngine.Networking as the game's LocalModelRequest uses it: the result codes of
   UnityWebRequest and the raw upload and buffered download handlers (the HTTP itself is the game's own). */
using System;

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
    }

    public class UploadHandler : IDisposable
    {
        protected byte[] bytes;
        public byte[] data => bytes;
        public void Dispose() => bytes = null;
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { bytes = data; }
    }

    // The game reads the response from LocalModelRequest itself, so the download handler holds nothing.
    public class DownloadHandler : IDisposable
    {
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public DownloadHandlerBuffer() { }
    }
}
