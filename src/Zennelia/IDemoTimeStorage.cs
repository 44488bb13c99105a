using System.Collections.Generic;

namespace Zennelia
{
    /// <summary>
    /// Ablage der Demozeilen ("key,start,ende").
    /// </summary>
    public interface IDemoTimeStorage
    {
        void Save(IEnumerable<string> demoLines);

        List<string> Load();

        bool Append(string line);
    }
}
