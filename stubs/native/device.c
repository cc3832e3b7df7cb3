/* Stand-in for the device library beside lcp: each export reads its value from lcp's shared memory,
   zero while there is none. */
#include <fcntl.h>
#include <sys/mman.h>
#include <unistd.h>
#include "segment.h"

static int reading(int index)
{
    int value = 0, fd = shm_open(SEGMENT, O_RDONLY, 0);
    if (fd < 0)
        return 0;
    int *readings = mmap(NULL, READINGS * sizeof(int), PROT_READ, MAP_SHARED, fd, 0);
    close(fd);
    if (readings != MAP_FAILED) {
        value = readings[index];
        munmap(readings, READINGS * sizeof(int));
    }
    return value;
}

short get_Tx(void) { return reading(0); }
short get_Ty(void) { return reading(1); }
short get_Tz(void) { return reading(2); }
short get_Rx(void) { return reading(3); }
short get_Ry(void) { return reading(4); }
short get_Rz(void) { return reading(5); }
int check_Foreground(void) { return reading(6); }
int get_Bt1(void) { return reading(7); }
