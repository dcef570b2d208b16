/*
 * Stand-in for the Windows shell's shell32.dll on machines without Windows. It exports only
 * SHChangeNotify, which 003_PDFFileAssociation calls after changing a file association, and
 * reports the call on standard output instead of notifying a shell. Mono finds it as
 * libshell32.so beside the program; the build compiles it there on non-Windows only.
 */
#include <stdio.h>

void SHChangeNotify(unsigned int wEventId, unsigned int uFlags, void *dwItem1, void *dwItem2)
{
    printf("SHChangeNotify event 0x%x flags 0x%x\n", wEventId, uFlags);
    fflush(stdout);
}
