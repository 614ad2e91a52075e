/* Stand-in for ZoomRooms.exe, the room meeting application. It is a native program so that the
 * process carries the name ZoomRooms, as the real app's does. It only stays running, as the real app
 * does, until it is closed: here until a file ZoomRooms.quit appears beside it, or after an hour.
 * While running it leaves its process id in ZoomRooms.running beside it. */
#include <stdio.h>
#include <string.h>
#include <unistd.h>

int main(void)
{
    char dir[4096], running[4200], quit[4200];
    ssize_t n = readlink("/proc/self/exe", dir, sizeof dir - 1);
    char *slash;
    FILE *f;
    int i;

    if (n <= 0)
        return 1;
    dir[n] = '\0';
    slash = strrchr(dir, '/');
    if (slash != NULL)
        *slash = '\0';
    snprintf(running, sizeof running, "%s/ZoomRooms.running", dir);
    snprintf(quit, sizeof quit, "%s/ZoomRooms.quit", dir);
    f = fopen(running, "w");
    if (f != NULL)
    {
        fprintf(f, "%d", (int)getpid());
        fclose(f);
    }
    printf("ZoomRooms running\n");
    fflush(stdout);
    for (i = 0; i < 3600 * 5 && access(quit, F_OK) != 0; i++)
        usleep(200000);
    return 0;
}
