// Stand-in for the spreadsheet program's interop types (a host program reached through COM): the
// members Quavilor.Microsoft.Office's ExcelShaper calls, declarations only. No object of these types exists here, as
// attaching to the running program fails before any is obtained.
using System.Collections;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public interface Application
    {
        Workbooks Workbooks { get; }
        Range ActiveCell { get; }
    }

    public interface Workbooks : IEnumerable
    {
    }

    public interface Workbook
    {
        string Name { get; }
        object ActiveSheet { get; }
    }

    public interface Worksheet
    {
        Shapes Shapes { get; }
    }

    public interface Range
    {
        float Left { get; }
        float Top { get; }
    }

    public interface Shapes
    {
        void AddOLEObject(object classType, object fileName);
        void AddPicture(string fileName, MsoTriState linkToFile, MsoTriState saveWithDocument,
            float left, float top, float width, float height);
    }
}
