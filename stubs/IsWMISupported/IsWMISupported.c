/* Stand-in for IsWMISupported.dll, the board vendor's native library that tells whether the board's
 * watchdog can be driven through WMI. Here it answers from the ACPI-WMI devices the kernel lists
 * under /sys/bus/wmi/devices: supported when there is at least one. */
#include <dirent.h>
#include <string.h>

int IsWMISupported(void)
{
    DIR *dir = opendir("/sys/bus/wmi/devices");
    struct dirent *entry;
    int found = 0;

    if (dir == NULL)
        return 0;
    while (!found && (entry = readdir(dir)) != NULL)
        found = strcmp(entry->d_name, ".") != 0 && strcmp(entry->d_name, "..") != 0;
    closedir(dir);
    return found;
}
