namespace MideLor.viewmodel
{
    /// <summary>
    /// One row of a key/value list: a cache entry on the debug cache page, or a language
    /// (code and name) in the language layer.
    /// </summary>
    public class viewmodelCache
    {
        public string Cache_Key { get; set; }
        public string Cache_Value { get; set; }
        public string Cache_Type { get; set; }
    }
}
