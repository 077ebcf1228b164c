/* Stand-in for Windows' User32, for the five calls that DOSBoxServices.cs makes,
 * built as libUser32.so for Mono on other systems than Windows. No real window is
 * touched (Mono gives no window handle): it keeps the item count of one system menu,
 * 7 as a standard window menu has, and the rectangle of one window, 640x400 as DOSBox's
 * first window has, and reports each call with its arguments on stderr. */
#include <stdio.h>
#include <stdint.h>

#define MF_BYPOSITION 0x400

static int menu_item_count = 7;
static int window_rect[4] = { 0, 0, 640, 400 }; /* left, top, right, bottom */

intptr_t GetSystemMenu(intptr_t hWnd, int bRevert)
{
    fprintf(stderr, "GetSystemMenu(hWnd=%ld, bRevert=%d)\n", (long)hWnd, bRevert);
    return hWnd;
}

int GetMenuItemCount(intptr_t hMenu)
{
    fprintf(stderr, "GetMenuItemCount(hMenu=%ld) = %d\n", (long)hMenu, menu_item_count);
    return menu_item_count;
}

int RemoveMenu(intptr_t hMenu, int nPosition, int wFlags)
{
    int removed = (wFlags & MF_BYPOSITION) && nPosition >= 0 && nPosition < menu_item_count;
    fprintf(stderr, "RemoveMenu(hMenu=%ld, nPosition=%d, wFlags=%d) = %d\n", (long)hMenu, nPosition, wFlags, removed);
    menu_item_count -= removed;
    return removed;
}

int GetWindowRect(intptr_t hWnd, int *rect)
{
    for (int i = 0; i < 4; i++)
        rect[i] = window_rect[i];
    fprintf(stderr, "GetWindowRect(hWnd=%ld) = %d, %d, %d, %d\n", (long)hWnd, rect[0], rect[1], rect[2], rect[3]);
    return 1;
}

int MoveWindow(intptr_t hWnd, int x, int y, int cx, int cy, int repaint)
{
    fprintf(stderr, "MoveWindow(hWnd=%ld, x=%d, y=%d, cx=%d, cy=%d, repaint=%d)\n", (long)hWnd, x, y, cx, cy, repaint);
    window_rect[0] = x;
    window_rect[1] = y;
    window_rect[2] = x + cx;
    window_rect[3] = y + cy;
    return 1;
}
