namespace DicomMwlSensor
{
    /// <summary>
    /// One scheduled station of the worklist and the number of worklist entries found for it. The first
    /// entry seen creates it (Count 1); later entries of the same station AE title are counted into it, so
    /// entries are equal when their AE titles are.
    /// </summary>
    public class MWLEntry
    {
        public string Aet { get; }
        public string Name { get; }
        public string Type { get; }
        public int Count { get; set; } = 1;

        public MWLEntry(string aet, string name, string type)
        {
            Aet = aet;
            Name = name;
            Type = type;
        }

        public override bool Equals(object obj)
        {
            return obj is MWLEntry other && other.Aet == Aet;
        }

        public override int GetHashCode()
        {
            return Aet == null ? 0 : Aet.GetHashCode();
        }
    }
}
