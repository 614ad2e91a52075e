/* Stand-in for UCAdminCommandManager.exe (the admin command helper the service agent keeps running). It is a native program so that the process carries the
 * name UCAdminCommandManager, as the real program's does. It notes its start (process id and arguments) in %CRESTRON_LOG%\UCAdminCommandManager.log and then stays up,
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
        snprintf(path, sizeof path, "%s/UCAdminCommandManager.log", dir);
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
