/* Stand-in for the Windows uxtheme.dll under Mono: SetWindowTheme succeeds and changes nothing
   (Mono's WinForms draws its own theme). */
#include <stdint.h>

int SetWindowTheme(intptr_t hWnd, const void *subAppName, const void *subIdList) {
    (void)hWnd; (void)subAppName; (void)subIdList;
    return 0;
}
