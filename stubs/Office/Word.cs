// Stand-in for the word processor's interop types (a host program reached through COM): the members
// Quavilor.Microsoft.Office's WordShaper calls, declarations only. No object of these types exists here, as attaching to
// the running program fails before any is obtained.
using System.Collections;

namespace Microsoft.Office.Interop.Word
{
    public interface Application
    {
        Windows Windows { get; }
    }

    public interface Windows : IEnumerable
    {
    }

    public interface Window
    {
        string Caption { get; }
        Document Document { get; }
    }

    public interface Document
    {
        InlineShapes InlineShapes { get; }
    }

    public interface InlineShapes : IEnumerable
    {
        int Count { get; }
        void AddOLEObject(ref object classType, object fileName);
        void AddPicture(string fileName);
    }

    public interface InlineShape
    {
        OLEFormat OLEFormat { get; }
        void Delete();
    }

    public interface OLEFormat
    {
        string IconLabel { get; }
    }
}
