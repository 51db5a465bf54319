/* Stand-in for GetConsoleProcessList from kernel32, which Mono lacks. Mono reaches it through the
 * <dllmap> in LicenseTool.exe.config. The console of a process is its controlling terminal; a process
 * without one shares the "console" of its session. Like the Windows function, it stores the ids of the
 * processes that share the caller's console (at most size of them) and returns how many there are,
 * or 0 on failure. */
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* Reads session id and terminal number from /proc/<pid>/stat; returns 0 on success. */
static int read_stat(const char *pid, long *session, long *tty)
{
	char path[64], line[1024];
	snprintf(path, sizeof path, "/proc/%s/stat", pid);
	FILE *file = fopen(path, "r");
	if (!file)
		return -1;
	size_t length = fread(line, 1, sizeof line - 1, file);
	fclose(file);
	line[length] = '\0';
	/* The command name in parentheses may hold spaces; the fields after it are
	 * state, ppid, pgrp, session, tty_nr. */
	char *rest = strrchr(line, ')');
	return rest && sscanf(rest + 1, " %*c %*d %*d %ld %ld", session, tty) == 2 ? 0 : -1;
}

int GetConsoleProcessList(int *buffer, int size)
{
	long session, tty, other_session, other_tty;
	if (read_stat("self", &session, &tty) != 0)
		return 0;
	DIR *proc = opendir("/proc");
	if (!proc)
		return 0;
	int count = 0;
	struct dirent *entry;
	while ((entry = readdir(proc)) != NULL)
	{
		if (entry->d_name[0] < '0' || entry->d_name[0] > '9' || read_stat(entry->d_name, &other_session, &other_tty) != 0)
			continue;
		if (tty != 0 ? other_tty == tty : other_tty == 0 && other_session == session)
		{
			if (count < size)
				buffer[count] = atoi(entry->d_name);
			count++;
		}
	}
	closedir(proc);
	return count;
}
