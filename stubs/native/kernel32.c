/* Stand-in for the two kernel32.dll calls that MemoryDllWrapper imports, answered by the dynamic loader. */
#include <dlfcn.h>

void *LoadLibrary(const char *path) { return dlopen(path, RTLD_NOW); }

void *GetProcAddress(void *module, const char *name) { return dlsym(module, name); }
