/* Stand-in for Windows' kernel32.dll: the three calls that the handler makes, on dlopen. */
#include <dlfcn.h>
#include <stdlib.h>
#include <string.h>

void *LoadLibrary(const char *path)
{
    char *unix_path = strdup(path);
    for (char *c = unix_path; *c; c++)
    {
        if (*c == '\\')
        {
            *c = '/';
        }
    }
    void *lib = dlopen(unix_path, RTLD_NOW | RTLD_LOCAL);
    free(unix_path);
    return lib;
}

void *GetProcAddress(void *lib, const char *funcName)
{
    return dlsym(lib, funcName);
}

int FreeLibrary(void *lib)
{
    return dlclose(lib) == 0;
}
