/*
 * Stand-in for the Windows kernel32.dll functions that ILSMemoryInterface imports, built with gcc
 * into kernel32.dll beside the program:
 * OpenFileMapping = shm_open of the name (-1 when it does not exist), MapViewOfFile = mmap of the
 * whole block, UnmapViewOfFile = munmap, GetPrivateProfileString = one key of one section of an
 * INI file (sections and keys case-insensitive, the default when missing). As Windows looks for an
 * INI file named without a folder in its own folder, such a name is looked for beside the program.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <dlfcn.h>
#include <fcntl.h>
#include <libgen.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <unistd.h>

#define MAX_VIEWS 16

static struct { void *address; size_t size; } views[MAX_VIEWS];

intptr_t OpenFileMapping(uint32_t access, int inherit, const char *name)
{
    char shm_name[256];
    snprintf(shm_name, sizeof shm_name, "%s%s", name[0] == '/' ? "" : "/", name);
    return shm_open(shm_name, O_RDWR, 0);
}

void *MapViewOfFile(intptr_t handle, uint32_t access, uint32_t offset_high, uint32_t offset_low, size_t bytes)
{
    struct stat st;
    if (bytes == 0)
    {
        if (fstat((int)handle, &st) != 0)
            return NULL;
        bytes = (size_t)st.st_size;
    }
    void *address = mmap(NULL, bytes, PROT_READ | PROT_WRITE, MAP_SHARED, (int)handle,
                         ((off_t)offset_high << 32) | offset_low);
    if (address == MAP_FAILED)
        return NULL;
    for (int i = 0; i < MAX_VIEWS; i++)
        if (views[i].address == NULL)
        {
            views[i].address = address;
            views[i].size = bytes;
            break;
        }
    return address;
}

int UnmapViewOfFile(void *address)
{
    for (int i = 0; i < MAX_VIEWS; i++)
        if (address != NULL && views[i].address == address)
        {
            views[i].address = NULL;
            return munmap(address, views[i].size) == 0;
        }
    return 0;
}

static char *trim(char *s)
{
    char *end = s + strlen(s);
    while (isspace((unsigned char)*s))
        s++;
    while (end > s && isspace((unsigned char)end[-1]))
        *--end = '\0';
    return s;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *ret, int size, const char *path)
{
    char beside[4096], line[1024];
    const char *value = def;
    int in_section = 0;
    if (strchr(path, '/') == NULL)
    {
        Dl_info info;
        dladdr((void *)GetPrivateProfileString, &info);
        snprintf(line, sizeof line, "%s", info.dli_fname);
        snprintf(beside, sizeof beside, "%s/%s", dirname(line), path);
        path = beside;
    }
    FILE *file = fopen(path, "r");
    while (file != NULL && value == def && fgets(line, sizeof line, file) != NULL)
    {
        char *text = trim(line);
        char *equals = strchr(text, '=');
        if (text[0] == '[' && strchr(text, ']') != NULL)
        {
            *strchr(text, ']') = '\0';
            in_section = strcasecmp(trim(text + 1), section) == 0;
        }
        else if (in_section && equals != NULL)
        {
            *equals = '\0';
            if (strcasecmp(trim(text), key) == 0)
                value = trim(equals + 1);
        }
    }
    snprintf(ret, (size_t)size, "%s", value);
    if (file != NULL)
        fclose(file);
    return (int)strlen(ret);
}
