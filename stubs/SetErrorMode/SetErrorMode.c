/* Stand-in for SetErrorMode from kernel32, which Mono lacks. Mono reaches it through the <dllmap> in
 * Common.ErrorFeedback.dll.config. Like the Windows function, it sets the process's error mode and returns
 * the previous one; there are no system error boxes here for the mode to suppress. */
static unsigned int error_mode;

unsigned int SetErrorMode(unsigned int mode)
{
	unsigned int previous = error_mode;
	error_mode = mode;
	return previous;
}
