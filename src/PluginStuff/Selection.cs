namespace AldeRex.PluginStuff
{
    /// <summary>
    /// Which elements an import applies to. SINGLE: the elements selected now.
    /// </summary>
    public enum Selection
    {
        SINGLE
    }
}
