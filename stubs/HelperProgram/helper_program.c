/* Stand-in for the helper programs the service agent and LaunchCCS start (UCAdminCommandManager,
 * UCUserSessionManager, UtpTaskMgr, UtsUpdateScreenMonitor). Each is built from this file as a native
 * program named NAME, so the process carries the real program's name. It notes its start (process id
 * and arguments) in %CRESTRON_LOG%\NAME.log; built with STAY_UP it then stays up, as the helpers the
 * service keeps running do, until it is closed or killed (or after an hour), else it exits 0. */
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
        snprintf(path, sizeof path, "%s/" NAME ".log", dir);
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
#ifdef STAY_UP
    for (i = 0; i < 3600; i++)
        sleep(1);
#endif
    return 0;
}
