/* Stand-in for the Windows App SDK runtime DLL (Microsoft.WindowsAppRuntime.dll), which cannot be
 * loaded off Windows. The program's module initializer calls WindowsAppRuntime_EnsureIsLoaded
 * before any of its code runs; like the library's own function, this one does nothing and returns
 * 0 (S_OK). The test build compiles it to Microsoft.WindowsAppRuntime.dll.so, the name .NET looks
 * for first on Linux. */
int WindowsAppRuntime_EnsureIsLoaded(void)
{
    return 0;
}
