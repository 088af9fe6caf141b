// Stand-in for Word's object model (Microsoft.Office.Interop.Word): the event interfaces and
// handler delegates the add-in hooks. Not Word itself.
namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// Declares handler delegates and two event interfaces; Word's ApplicationEvents4_Event also
    /// has Quit, DocumentChange and more, which this stub omits.
    /// </summary>
    public delegate void ApplicationEvents4_DocumentBeforeSaveEventHandler(Document Doc, ref bool SaveAsUI, ref bool Cancel);
    public delegate void ApplicationEvents4_DocumentBeforePrintEventHandler(Document Doc, ref bool Cancel);
    public delegate void ApplicationEvents4_WindowSelectionChangeEventHandler(Selection Sel);
    public delegate void ApplicationEvents4_DocumentOpenEventHandler(Document Doc);
    public delegate void ApplicationEvents4_NewDocumentEventHandler(Document Doc);
    public delegate void DocumentEvents2_ContentControlOnExitEventHandler(ContentControl ContentControl, ref bool Cancel);

    public interface ApplicationEvents4_Event
    {
        event ApplicationEvents4_DocumentBeforeSaveEventHandler DocumentBeforeSave;
        event ApplicationEvents4_DocumentBeforePrintEventHandler DocumentBeforePrint;
        event ApplicationEvents4_WindowSelectionChangeEventHandler WindowSelectionChange;
        event ApplicationEvents4_DocumentOpenEventHandler DocumentOpen;
        event ApplicationEvents4_NewDocumentEventHandler NewDocument;
    }

    public interface DocumentEvents2_Event
    {
        event DocumentEvents2_ContentControlOnExitEventHandler ContentControlOnExit;
    }
}
