/*
 * Stand-in for shell32.dll under Mono on Linux: only ShellExecute, with which the PDA parts start
 * the station program. It starts the file with its parameters without waiting; a Windows path's
 * backslashes become '/', and a .exe is run with mono. Like Windows it returns a value above 32
 * on success.
 */
#include <spawn.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/types.h>

extern char **environ;

int ShellExecute(const char *hwnd, const char *operation, const char *file, const char *parameters,
                 const char *directory, int show)
{
    char *path, *argv[4], *c;
    int argc = 0, result;
    size_t length;
    pid_t pid;

    (void)hwnd;
    (void)operation;
    (void)directory;
    (void)show;
    if (file == NULL)
        return 2; /* ERROR_FILE_NOT_FOUND */

    path = strdup(file);
    for (c = path; *c; c++)
        if (*c == '\\')
            *c = '/';
    length = strlen(path);
    if (length > 4 && strcasecmp(path + length - 4, ".exe") == 0)
        argv[argc++] = "mono";
    argv[argc++] = path;
    if (parameters != NULL && *parameters)
        argv[argc++] = (char *)parameters;
    argv[argc] = NULL;

    result = posix_spawnp(&pid, argv[0], NULL, NULL, argv, environ);
    free(path);
    return result == 0 ? 42 : 2;
}
