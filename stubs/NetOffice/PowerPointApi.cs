// Stand-in for a host program: NetOffice.PowerPointApi wraps Microsoft PowerPoint, started over COM. This machine has no
// PowerPoint, and this stand-in behaves as NetOffice does on such a machine: every call that needs the host fails
// because the PowerPoint class is not registered, starting with creating the Application, so callers find no
// PowerPoint. The types have the shapes callers use.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NetOffice.OfficeApi.Enums;

namespace NetOffice.PowerPointApi
{
    internal static class Host
    {
        // REGDB_E_CLASSNOTREG: what COM answers when the requested program is not installed.
        private const int ClassNotRegistered = unchecked((int)0x80040154);

        internal static COMException NotInstalled()
        {
            return new COMException("PowerPoint.Application is not registered: PowerPoint is not installed.", ClassNotRegistered);
        }
    }

    public class Application : IDisposable
    {
        public Application()
        {
            throw Host.NotInstalled();
        }

        public Presentations Presentations { get; } = new Presentations();

        public void Quit()
        {
            throw Host.NotInstalled();
        }

        public void Dispose()
        {
            Presentations.Clear();
        }
    }

    public class Presentations : List<Presentation>
    {
        public Presentation Open(string fileName, MsoTriState readOnly, MsoTriState untitled, MsoTriState withWindow)
        {
            throw Host.NotInstalled();
        }
    }

    public class Presentation : IDisposable
    {
        public List<Slide> Slides { get; } = new List<Slide>();

        public void Dispose()
        {
            Slides.Clear();
        }
    }

    public class Slide
    {
        /// <summary>
        /// The host writes the slide as an image file of the given filter name ("png", "jpg") and pixel width.
        /// </summary>
        public void Export(string fileName, string filterName, int scaleWidth)
        {
            throw Host.NotInstalled();
        }
    }
}

namespace NetOffice.OfficeApi.Enums
{
    public enum MsoTriState
    {
        msoTriStateToggle = -3,
        msoTriStateMixed = -2,
        msoTrue = -1,
        msoFalse = 0,
        msoCTrue = 1
    }
}
