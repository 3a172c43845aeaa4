namespace ObneTro.Lib.Unity.UI.Tag
{
    /// <summary>
    /// A tag as shown in a tag area: its name, how often it is used and its backend id.
    /// </summary>
    public class Tag
    {
        public string name;
        public int count;
        public int id;

        public Tag(string name, int count, int id)
        {
            this.name = name;
            this.count = count;
            this.id = id;
        }
    }
}
