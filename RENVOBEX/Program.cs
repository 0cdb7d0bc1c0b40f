using System.Collections.ObjectModel;
using System.Drawing;

namespace RENVOBEX
{
    /// <summary>
    /// A program whose traffic goes through Tor, as lcPrograms shows it.
    /// </summary>
    public class Program
    {
        public Program(string name, string path, Icon icon)
        {
            Name = name;
            Path = path;
        }

        public string Name { get; set; }
        public string Path { get; set; }
    }

    /// <summary>
    /// The programs list that lcPrograms binds.
    /// </summary>
    public class ProgramItems : ObservableCollection<Program>
    {
    }
}
