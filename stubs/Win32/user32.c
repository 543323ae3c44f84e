/*
 * Stand-in for the Windows user32.dll functions that ILSMemoryInterface imports, built with gcc
 * into user32.dll beside the program: there is no window, and a message box is its caption and
 * text on standard error.
 */
#include <stdint.h>
#include <stdio.h>

intptr_t GetActiveWindow(void)
{
    return 0;
}

int MessageBox(intptr_t window, const char *text, const char *caption, unsigned type)
{
    fprintf(stderr, "%s: %s\n", caption, text);
    return 1; /* IDOK */
}
