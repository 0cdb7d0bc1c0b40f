using System;
using System.Collections.Generic;
using System.Text;

namespace RandomNameGenerator
{
    /// <summary>
    /// Makes up names with a Markov chain over a short list of sample names: each letter is drawn
    /// from the letters that follow the previous 'order' letters in the samples.
    /// </summary>
    public class MarkovNameGenerator
    {
        /// <summary>
        /// Longest name given, so that two more digits still keep a relay nickname within Tor's 19
        /// characters.
        /// </summary>
        const int MaxLength = 17;

        static readonly string[] Samples =
        {
            "alexander", "benedict", "cassandra", "dorothea", "evangeline", "frederick", "gabriella",
            "harrison", "isabella", "jonathan", "katherine", "leonardo", "margaret", "nathaniel",
            "octavia", "penelope", "quentin", "rosalind", "sebastian", "theodora", "ulysses",
            "valentina", "winifred", "xavier", "yolanda", "zachary"
        };

        readonly Dictionary<string, List<char>> chains = new Dictionary<string, List<char>>();
        readonly HashSet<string> used = new HashSet<string>();
        readonly Random random = new Random();
        readonly int order;
        readonly int minLength;

        public MarkovNameGenerator(int order, int minLength)
        {
            this.order = order;
            this.minLength = minLength;
            // '^' pads the start of a sample and '$' marks its end.
            foreach (string sample in Samples)
            {
                string text = new string('^', order) + sample + "$";
                for (int i = order; i < text.Length; i++)
                {
                    string key = text.Substring(i - order, order);
                    if (!chains.ContainsKey(key))
                    {
                        chains[key] = new List<char>();
                    }
                    chains[key].Add(text[i]);
                }
            }
        }

        /// <summary>
        /// A new name, capitalised, of minLength to 17 Latin letters.
        /// </summary>
        public string NextName
        {
            get
            {
                while (true)
                {
                    StringBuilder name = new StringBuilder();
                    string key = new string('^', order);
                    while (name.Length <= MaxLength)
                    {
                        List<char> next = chains[key];
                        char c = next[random.Next(next.Count)];
                        if (c == '$')
                        {
                            break;
                        }
                        name.Append(c);
                        key = (key + c).Substring(1);
                    }
                    string result = name.ToString();
                    if (result.Length >= minLength && result.Length <= MaxLength && used.Add(result))
                    {
                        return char.ToUpper(result[0]) + result.Substring(1);
                    }
                }
            }
        }
    }
}
