namespace mshtml {
    using System.Runtime.InteropServices;

    /// <summary>
    /// The class <c>HTMLAnchorEvents_onclickEventHandler</c>
    /// represents the HTMLAnchorEvents_onclickEventHandler's event object.
    /// </summary>
    [TypeIdentifier("3050f1c5-98b5-11cf-bb82-00aa00bdce0b", "mshtml.HTMLAnchorEvents_onclickEventHandler")]
    public delegate bool HTMLAnchorEvents_onclickEventHandler();
}
