/*
 * Stand-in for user32.dll's GetWindowThreadProcessId, built by gcc into the output folders as
 * libuser32.so. There are no windows here, so no window exists: it answers process 0 and returns 0,
 * as Windows does for a window that does not exist.
 */
int GetWindowThreadProcessId(int hWnd, int *lpdwProcessId)
{
    *lpdwProcessId = 0;
    return 0;
}
