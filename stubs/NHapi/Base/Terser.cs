// Replacement of NHapi's Terser (NHapi is not served): gets and sets values of a message by
// location, e.g. "/MSH-9", "/PID-5(1)-2" or "/PID-3-4-1" (segment, field, repetition, component,
// subcomponent).
using System.Text.RegularExpressions;
using NHapi.Base.Model;

namespace NHapi.Base.Util
{
    public class Terser
    {
        private static readonly Regex Spec = new Regex(@"^/?\.?([A-Z0-9]{3})-(\d+)(?:\((\d+)\))?(?:-(\d+))?(?:-(\d+))?$");

        private readonly AbstractMessage message;

        public Terser(IMessage message)
        {
            this.message = (AbstractMessage)message;
        }

        public ISegment getSegment(string segSpec)
        {
            // Only the name after the last '/' is kept, so any group parts of a path are skipped;
            // NHapi's Terser walks those groups to find the segment.
            string name = segSpec.Substring(segSpec.LastIndexOf('/') + 1).TrimStart('.');
            Segment segment = message.GetSegment(name);
            if (segment == null)
                throw new HL7Exception("The message structure " + message.GetType().Name + " has no segment " + name);
            return segment;
        }

        public void Set(string spec, string value)
        {
            Match m = Spec.Match(spec);
            if (!m.Success)
                throw new HL7Exception("Not a location in the form /SEG-field(rep)-component-subcomponent: " + spec);
            Segment segment = (Segment)getSegment(m.Groups[1].Value);
            segment.Set(int.Parse(m.Groups[2].Value), Number(m.Groups[3], 0), Number(m.Groups[4], 1), Number(m.Groups[5], 1), value);
        }

        public static string Get(ISegment segment, int field, int rep, int component, int subcomponent)
        {
            return ((Segment)segment).Get(field, rep, component, subcomponent);
        }

        private static int Number(Group group, int absent)
        {
            return group.Success ? int.Parse(group.Value) : absent;
        }
    }
}
