namespace TelveLix.WpfUtils
{
    /// <summary>
    /// One entry of the srs.xml list: the EPSG code and the name of a coordinate reference system.
    /// </summary>
    public class CRS
    {
        public CRS(string code, string name)
        {
            Code = code;
            Name = name;
        }

        public string Code { get; private set; }

        public string Name { get; private set; }
    }
}
