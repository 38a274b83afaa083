/* Plain stand-in for ImageCache.dll, the native cache that keeps the folder's drawings,
   blends the other columns of a row in as reference and sends the result to 8bitpaint.
   It does none of that image work: each function only lets TimeSheetFiler's calls return,
   keeps nothing and returns a null pointer. Put the real ImageCache.dll in its place. */
#include <stddef.h>

#ifdef _WIN32
#define EXPORT __declspec(dllexport)
#else
#define EXPORT
#endif

EXPORT void *Initialize(void) { return NULL; }
EXPORT void *ReleaseAll(void) { return NULL; }
EXPORT void *AddFile(const char *filename) { (void)filename; return NULL; }
EXPORT void *BlendFile(const char *filename) { (void)filename; return NULL; }
EXPORT void *SendFile(void) { return NULL; }
