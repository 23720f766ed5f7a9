// Replacement of NHapi's message model (NHapi is not served): a message is an ordered list of
// segments; a segment holds its fields as repetitions of components of subcomponents.
using System.Collections.Generic;
using System.Linq;

namespace NHapi.Base.Model
{
    public interface IMessage
    {
        string Version { get; }
    }

    public interface ISegment
    {
    }

    /// <summary>Base of the message structures of a version assembly (e.g. NHapi.Model.V25).</summary>
    public abstract class AbstractMessage : IMessage
    {
        internal readonly List<Segment> Segments;

        protected AbstractMessage(string version, params string[] segmentNames)
        {
            Version = version;
            Segments = segmentNames.Select(name => new Segment(name)).ToList();
        }

        public string Version { get; }

        internal Segment GetSegment(string name)
        {
            return Segments.FirstOrDefault(s => s.Name == name);
        }

        /// <summary>Fills the first empty segment of the structure with that name, or appends it.</summary>
        internal void Add(Segment segment)
        {
            int index = Segments.FindIndex(s => s.Name == segment.Name && s.IsEmpty);
            if (index < 0)
                Segments.Add(segment);
            else
                Segments[index] = segment;
        }
    }

    public class Segment : ISegment
    {
        // Fields[n - 1]: repetitions of field n; a repetition: components; a component: subcomponents.
        internal readonly List<List<List<List<string>>>> Fields = new List<List<List<List<string>>>>();

        public Segment(string name)
        {
            Name = name;
        }

        public string Name { get; }

        internal bool IsEmpty => Fields.All(f => f.Count == 0);

        /// <summary>Field and repetition as in HL7 (field from 1, repetition from 0), component and
        /// subcomponent from 1; null when not valued.</summary>
        internal string Get(int field, int rep, int component, int subcomponent)
        {
            if (field < 1 || field > Fields.Count || rep >= Fields[field - 1].Count)
                return null;
            List<List<string>> components = Fields[field - 1][rep];
            if (component < 1 || component > components.Count || subcomponent < 1 || subcomponent > components[component - 1].Count)
                return null;
            return components[component - 1][subcomponent - 1];
        }

        internal void Set(int field, int rep, int component, int subcomponent, string value)
        {
            while (Fields.Count < field)
                Fields.Add(new List<List<List<string>>>());
            List<List<List<string>>> reps = Fields[field - 1];
            while (reps.Count <= rep)
                reps.Add(new List<List<string>>());
            while (reps[rep].Count < component)
                reps[rep].Add(new List<string>());
            List<string> subs = reps[rep][component - 1];
            while (subs.Count < subcomponent)
                subs.Add("");
            subs[subcomponent - 1] = value ?? "";
        }
    }
}
