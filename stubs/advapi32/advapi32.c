/*
 * Stand-in for advapi32.dll, the Windows security API, for the agent under Mono on Linux.
 * Only what the agent calls: RevertToSelf. A Linux thread carries no impersonation token, so the
 * thread already runs under the process's own identity and reverting succeeds.
 */
int RevertToSelf(void)
{
    return 1;
}
