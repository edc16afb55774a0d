/*
 * Collects text in memory like StringWriter but reports the encoding passed in, which
 * XmlTextWriter names in the declaration.
 */
using System.Text;
using System.IO;

namespace Ralnevan.SimpleDB.Support
{
  public class StringWriterWithEncoding : StringWriter
  {
    private Encoding _encoding;
    public StringWriterWithEncoding(Encoding encoding)
    {
      _encoding = encoding;
    }
    public override Encoding Encoding
    {
      get { return _encoding; }
    }
  }
}
