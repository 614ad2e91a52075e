/* Stand-in for UtpTaskMgr.exe (the engine task manager that LaunchCCS starts). It is a native program so that the process carries the
 * name UtpTaskMgr, as the real program's does. It notes its start (process id and arguments) in %CRESTRON_LOG%\UtpTaskMgr.log and exits 0. */
#include <stdio.h>
#include <stdlib.h>
#include <unistd.h>

int main(int argc, char **argv)
{
    const char *dir = getenv("CRESTRON_LOG");
    char path[4200];
    FILE *f;
    int i;

    if (dir != NULL)
    {
        snprintf(path, sizeof path, "%s/UtpTaskMgr.log", dir);
        f = fopen(path, "a");
        if (f != NULL)
        {
            fprintf(f, "Started pid=%d args=", (int)getpid());
            for (i = 1; i < argc; i++)
                fprintf(f, i > 1 ? " %s" : "%s", argv[i]);
            fprintf(f, "\n");
            fclose(f);
        }
    }
    return 0;
}
