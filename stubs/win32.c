/* Stand-in for the user32/kernel32 calls Grunt makes, built off Windows by Grunt.csproj and mapped
 * by stubs/App.config (see README). Idle time comes from the X server on $DISPLAY (the user's
 * desktop session); a message box is written to standard error. */
#include <stdint.h>
#include <stdio.h>
#include <time.h>
#include <X11/Xlib.h>
#include <X11/extensions/scrnsaver.h>

typedef struct { uint32_t cbSize; uint32_t dwTime; } LASTINPUTINFO;

uint32_t GetTickCount(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (uint32_t)((uint64_t)ts.tv_sec * 1000 + ts.tv_nsec / 1000000);
}

int GetLastInputInfo(LASTINPUTINFO *plii)
{
    Display *display = XOpenDisplay(NULL);
    if (!display) return 0;
    XScreenSaverInfo *info = XScreenSaverAllocInfo();
    int ok = XScreenSaverQueryInfo(display, DefaultRootWindow(display), info);
    if (ok) plii->dwTime = GetTickCount() - (uint32_t)info->idle;
    XFree(info);
    XCloseDisplay(display);
    return ok ? 1 : 0;
}

static void put_utf16(const uint16_t *s)
{
    for (; s && *s; s++) {
        uint32_t c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
        if (c < 0x80) fputc(c, stderr);
        else if (c < 0x800) fprintf(stderr, "%c%c", 0xC0 | c >> 6, 0x80 | (c & 0x3F));
        else if (c < 0x10000) fprintf(stderr, "%c%c%c", 0xE0 | c >> 12, 0x80 | (c >> 6 & 0x3F), 0x80 | (c & 0x3F));
        else fprintf(stderr, "%c%c%c%c", 0xF0 | c >> 18, 0x80 | (c >> 12 & 0x3F), 0x80 | (c >> 6 & 0x3F), 0x80 | (c & 0x3F));
    }
}

int MessageBoxW(void *hWnd, const uint16_t *text, const uint16_t *caption, unsigned int type)
{
    (void)hWnd; (void)type;
    put_utf16(caption);
    fputs(": ", stderr);
    put_utf16(text);
    fputc('\n', stderr);
    fflush(stderr);
    return 1; /* IDOK */
}
