/* Stand-in for the hdsm.dll device library that reads a hard drive's id on Windows. It lets
   Form1.GetHDDId run: whatever the drive and access type, the id is this machine's id from
   /etc/machine-id. */
#include <stdio.h>
#include <string.h>

short getHardDriveId(char *id, char drive, short type) {
    FILE *f = fopen("/etc/machine-id", "r");
    id[0] = 0;
    if (f) {
        if (fgets(id, 1024, f)) id[strcspn(id, "\n")] = 0;
        fclose(f);
    }
    return (short)strlen(id);
}
