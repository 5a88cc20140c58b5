/*
 * Stand-in for the four functions of Windows' kernel32.dll that DMStitcher imports
 * (LoadLibrary, GetProcAddress, FreeLibrary, CopyMemory), built as libkernel32.so.
 * Mono reaches it through the dllmap in ObreLor.dll.config.
 */
#include <dlfcn.h>
#include <stdio.h>
#include <string.h>

/* A bare file name is taken from the current directory, as LoadPanoramaDll's File.Exists does. */
void *LoadLibrary(const char *name)
{
    char path[4096];

    if (name == NULL)
    {
        return NULL;
    }
    if (strchr(name, '/') == NULL)
    {
        snprintf(path, sizeof(path), "./%s", name);
        name = path;
    }
    return dlopen(name, RTLD_NOW | RTLD_LOCAL);
}

void *GetProcAddress(void *module, const char *name)
{
    return module == NULL ? NULL : dlsym(module, name);
}

int FreeLibrary(void *module)
{
    return module != NULL && dlclose(module) == 0;
}

void CopyMemory(void *destination, const void *source, int length)
{
    memmove(destination, source, (size_t)length);
}
