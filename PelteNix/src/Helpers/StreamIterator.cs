/*
 * Reads a TextReader line by line, keeping the line just read in Current and the one before in
 * Previous; at end of input Current becomes null.
 */
using System.IO;

namespace PelteNix.Helpers
{
    public class StreamIterator
    {
        public bool EndOfStream
        {
            get { return TextReader.Peek() < 0; }
        }

        private TextReader TextReader;

        public StreamIterator(TextReader textReader)
        {
            TextReader = textReader;
        }

        public string Current;
        public string Previous;

        public string ReadCurrent()
        {
            Previous = Current;
            Current = TextReader.ReadLine();
            return Current;
        }
    }
}
