/*
 * Bundles a named pipe client stream with a read buffer, 8125 bytes unless one is passed in, and a
 * StringBuilder that gathers message text.
 */
using System.IO.Pipes;
using System.Text;

namespace HuddlyNamedPipe
{
    internal class PipeClientState
    {
        private const int BufferSize = 8125;

        public PipeClientState(NamedPipeClientStream pipeServer) :
            this(pipeServer, new byte[BufferSize])
        {
        }

        public PipeClientState(NamedPipeClientStream pipeServer, byte[] buffer) 
        {
            PipeClient = pipeServer;
            Buffer = buffer;
            Message = new StringBuilder();
        }

        public byte[] Buffer { get; private set; }

        public NamedPipeClientStream PipeClient { get; private set; }

        public StringBuilder Message { get; private set; }
    }
}
