/* Debian's embedded Firebird 3.0.11 engine (libEngine12.so) repeats fstat64 for as long as errno reads
   EINTR, even after a call that succeeded. Mono leaves EINTR in errno on the threads whose blocking calls
   it interrupts (closed sockets, stopped listeners, a stopping service), and a Firebird call made later on
   such a thread never returns. Preloaded (LD_PRELOAD), this clears errno after a successful fstat64. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <sys/stat.h>

int fstat64(int fd, struct stat64 *buf)
{
    static int (*next)(int, struct stat64 *);
    if (!next)
        next = (int (*)(int, struct stat64 *))dlsym(RTLD_NEXT, "fstat64");
    int rc = next(fd, buf);
    if (rc == 0)
        errno = 0;
    return rc;
}
