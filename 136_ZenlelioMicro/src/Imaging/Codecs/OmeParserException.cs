/*
 * Exception type that carries just a message string, with no inner exception.
 */
namespace Zenlelio.Micro.Imaging.Codecs
{
  public class OmeParserException : System.Exception
  {
    public OmeParserException (string msg) : base (msg)
    {

    }
  }
}
