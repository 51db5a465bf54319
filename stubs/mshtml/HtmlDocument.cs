// Stand-in for the Microsoft.mshtml interop assembly (not served): the members of the browser's HTML document object
// model that callers read. The browser hands out its document as a COM object; these interfaces reach it through its
// IDispatch (the interface id below is IDispatch's), so every member is called by its name, as a script calls it, and
// a name the object does not know fails with a COMException.
using System.Runtime.InteropServices;

namespace mshtml
{
    [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLDocument2
    {
        IHTMLElement body { get; }
    }

    [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLElement
    {
        object document { get; }
    }

    [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface HTMLDocument
    {
        object firstChild { get; }
    }

    [ComImport, Guid("00020400-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface HTMLCommentElement
    {
        int clientHeight { get; }

        int clientWidth { get; }

        object nextSibling { get; }
    }
}
