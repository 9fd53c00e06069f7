/*
 * Stand-in for kernel32.dll's LoadLibrary, the only kernel32 call of RALDAREN.Scripting: it loads
 * the library it is given. Mono maps kernel32.dll to its own runtime, which has no LoadLibrary, so
 * RALDAREN.Scripting.dll.config sends that one call here.
 */
#include <dlfcn.h>

void *LoadLibrary(const char *file_name)
{
    return dlopen(file_name, RTLD_NOW);
}
