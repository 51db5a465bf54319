using System.Runtime.CompilerServices;

// The device layer's plain rules (tap decision, smoothing) are checked by the test project.
[assembly: InternalsVisibleTo("Tests")]
