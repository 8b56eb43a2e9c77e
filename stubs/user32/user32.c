/* Stand-in for the Windows user32.dll calls the WinForms parts make under Mono (there is no user32
   there): SendMessage answers 0 as for a message the window does not handle (list view header
   sort arrows stay unset); GetAsyncKeyState reports no key down. */
#include <stdint.h>

intptr_t SendMessage(intptr_t hWnd, int msg, intptr_t wParam, intptr_t lParam) {
    (void)hWnd; (void)msg; (void)wParam; (void)lParam;
    return 0;
}

intptr_t SendMessageW(intptr_t hWnd, int msg, intptr_t wParam, intptr_t lParam) {
    return SendMessage(hWnd, msg, wParam, lParam);
}

short GetAsyncKeyState(int vKey) {
    (void)vKey;
    return 0;
}
