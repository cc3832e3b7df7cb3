/* Stand-in for the device's control program: each line of eight integers read from standard input
   (Tx Ty Tz Rx Ry Rz foreground button1) becomes the device's current readings in shared memory. */
#include <fcntl.h>
#include <stdio.h>
#include <sys/mman.h>
#include <unistd.h>
#include "segment.h"

int main(void)
{
    int fd = shm_open(SEGMENT, O_CREAT | O_RDWR, 0600);
    if (fd < 0 || ftruncate(fd, READINGS * sizeof(int)) < 0) {
        perror("lcp: " SEGMENT);
        return 1;
    }
    int *readings = mmap(NULL, READINGS * sizeof(int), PROT_READ | PROT_WRITE, MAP_SHARED, fd, 0);
    close(fd);
    int line[READINGS];
    char text[256];
    while (fgets(text, sizeof text, stdin)) {
        if (sscanf(text, "%d %d %d %d %d %d %d %d", &line[0], &line[1], &line[2], &line[3],
                   &line[4], &line[5], &line[6], &line[7]) == READINGS) {
            for (int i = 0; i < READINGS; i++)
                readings[i] = line[i];
        } else {
            fprintf(stderr, "lcp: expected eight integers: Tx Ty Tz Rx Ry Rz foreground button1\n");
        }
    }
    shm_unlink(SEGMENT);
    return 0;
}
