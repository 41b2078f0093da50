/*
 * Holds a case entry's ID and a stored text key, and returns the key's translation through
 * Translator on every read of Name_Lang.
 */
using MideLor.helper;

namespace EVTEREX.ic_viewmodel
{
    public class Case
    {
        public int ID { get; set; }
        public string Name_Old { get; set; }
        private string name_Lang { get; set; }
        public string Name_Lang
        {
            get { return Translator.Instance[name_Lang]; }
            set { name_Lang = value; }
        }
    }
}
