// Stand-in for ADO (ADODB): a text stream that a recordset opens from.
namespace ADODB
{
    public enum StreamWriteEnum { adWriteChar = 0 }

    public class Stream
    {
        internal string Text { get; private set; } = "";

        public int Position { get; set; }

        public void Open(object Source = null)
        {
            Text = "";
        }

        public void WriteText(string Data, StreamWriteEnum Options = StreamWriteEnum.adWriteChar)
        {
            Text += Data;
        }

        public void Close()
        {
        }
    }
}
