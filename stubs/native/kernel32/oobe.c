/* Stand-in for kernel32's OOBE calls (Windows first-run setup): no Windows setup runs on this machine, so it is
   complete; a wait registered for its end is answered at once. BOOL is a 4-byte int, as P/Invoke marshals bool. */
typedef void (*OobeCallback)(void *context);

int OOBEComplete(int *complete)
{
    *complete = 1;
    return 1;
}

int RegisterWaitUntilOOBECompleted(OobeCallback callback, void *context, void **waitHandle)
{
    *waitHandle = (void *)callback;
    callback(context);
    return 1;
}

int UnregisterWaitUntilOOBECompleted(void *waitHandle)
{
    return waitHandle != 0;
}
