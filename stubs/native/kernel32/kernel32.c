/* Stand-in for the kernel32 calls the parts declare: LoadLibrary loads a shared library with dlopen. */
#include <dlfcn.h>

void *LoadLibrary(const char *fileName)
{
    return dlopen(fileName, RTLD_NOW);
}
