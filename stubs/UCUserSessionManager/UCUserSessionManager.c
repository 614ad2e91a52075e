/* Stand-in for UCUserSessionManager.exe (the helper the service agent starts in the signed-in user's session). It is a native program so that the process carries the
 * name UCUserSessionManager, as the real program's does. It notes its start (process id and arguments) in %CRESTRON_LOG%\UCUserSessionManager.log and then stays up,
 * as the helper does, until it is closed or killed (or after an hour). */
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
        snprintf(path, sizeof path, "%s/UCUserSessionManager.log", dir);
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
    for (i = 0; i < 3600; i++)
        sleep(1);
    return 0;
}
