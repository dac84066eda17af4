/*
 * Stand-in for LorlaNiaLibrary.dll, the program's native helper library, which can't be had here.
 * Built by gcc into the output folders as libLorlaNiaLibrary.so, the name Mono finds for
 * [DllImport("LorlaNiaLibrary.dll")]. Its activation check always refuses.
 */
#include <stdio.h>
#include <unistd.h>

int GetLorlaNiaLibraryVersion(void)
{
    return 1;
}

int InitializeLibrary(const char *path1, const char *path2, const char *path3, const char *path4,
                      const char *path5, const char *log, int bChinese)
{
    return 0;
}

/* The activation check: the stand-in holds no licence, so the library is never activated. */
int StartSuppressingOfficeDialogs(void)
{
    return 1;
}

int StopSuppressingOfficeDialogs(void)
{
    return 0;
}

/* Stands in for the external debug window: one line to standard error, then the delay. */
int LogToDebugWindow(const char *message, int delay_ms)
{
    fprintf(stderr, "%s\n", message);
    if (delay_ms > 0)
        usleep(delay_ms * 1000);
    return 0;
}
