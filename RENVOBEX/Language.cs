using System.Xml;

namespace RENVOBEX
{
    /// <summary>
    /// The interface language: its name, the path of its file under lang\ and the loaded file.
    /// </summary>
    public struct Language
    {
        public string Name;
        public string Path;
        public XmlDocument XML;
    }
}
