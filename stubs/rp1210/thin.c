/*
 * Stand-in for an RP1210 adapter driver library (nblr32, nuln2r32, cil7r32, cimr32) and for the
 * kernel32.dll name. It holds nothing itself: it is linked to depend on librp1210.so (or
 * libkernel32.so) with rpath $ORIGIN, so dlopen of it plus dlsym of an export name finds the one
 * shared implementation there (glibc's dlsym on a handle searches the handle's dependencies).
 */
