// Stand-in for the office programs' shared interop types (the programs are hosts reached through
// COM): the enumeration members Quavilor.Microsoft.Office passes and compares, declarations only.
namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoFalse,
        msoCTrue
    }

    public enum MsoShapeType
    {
        msoEmbeddedOLEObject
    }
}
