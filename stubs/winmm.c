/* Stand-in for Windows' winmm.dll, which this machine lacks, as it lacks a sound device: its one
   function that the mod calls prints the file and the flags it was asked to play and succeeds. */
#include <stdio.h>

int PlaySound(const char *sound, void *module, int flags)
{
    fprintf(stderr, "winmm: PlaySound %s, flags 0x%X\n", sound, flags);
    return 1;
}
