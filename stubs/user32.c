/*
 * Stand-in for Win32's user32 (the window manager), which Mono does not have.
 * Tetra.FeatureRepository.NativeMethods P/Invokes ShowScrollBar on every window message of a
 * ListViewWithoutHorzScrollBar; Mono's list view draws its own scroll bars, so this only reports
 * success (nonzero), as user32 does.
 */
int ShowScrollBar(void *hWnd, int wBar, int bShow)
{
    (void)hWnd;
    (void)wBar;
    (void)bShow;
    return 1;
}
