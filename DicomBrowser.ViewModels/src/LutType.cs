namespace Voyance.Common
{
    /// <summary>The LUT functions the browser offers (Utils.GenerateLinearLut).</summary>
    public enum LutType
    {
        Linear
    }
}
