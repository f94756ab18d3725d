/*
 * Stand-in for the few Windows entry points the code calls directly, for Mono on Linux. Mapped by
 * the dllmap in Commons.dll.config:
 *  - kernel32 FindFirstFileW / FindNextFileW / FindClose, for the one search the code makes: the
 *    named pipes (\\.\pipe\*). Mono's IPC channels are Unix sockets named after their port name in
 *    the temp folder ($TMPDIR or /tmp), so those sockets are listed as the pipes.
 *  - user32 GetWindowDC / ReleaseDC: the device context is a libgdiplus graphics on the control's
 *    X window (GdipCreateFromXDrawable_linux) over Mono's own X display, which Graphics.FromHdc
 *    accepts.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <stdio.h>
#include <dlfcn.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define INVALID_HANDLE_VALUE ((intptr_t)-1)

/* WIN32_FIND_DATAW as Win32Utils declares it: cFileName (260 UTF-16 units) at offset 44. */
typedef struct {
    uint32_t attributes;
    uint32_t times[6];
    uint32_t size_high, size_low, reserved0, reserved1;
    uint16_t file_name[260];
    uint16_t alternate_file_name[14];
} find_data;

typedef struct {
    DIR *dir;
    char path[1024];
} find_handle;

static int next_socket(find_handle *h, find_data *data)
{
    struct dirent *entry;
    while ((entry = readdir(h->dir)) != NULL) {
        char full[2048];
        struct stat st;
        snprintf(full, sizeof full, "%s/%s", h->path, entry->d_name);
        if (stat(full, &st) == 0 && S_ISSOCK(st.st_mode)) {
            size_t i, n = strlen(entry->d_name);
            memset(data, 0, sizeof *data);
            for (i = 0; i < n && i < 259; i++)
                data->file_name[i] = (unsigned char)entry->d_name[i];
            return 1;
        }
    }
    return 0;
}

intptr_t FindFirstFileW(const uint16_t *pattern, find_data *data)
{
    const char *tmp = getenv("TMPDIR");
    find_handle *h = calloc(1, sizeof *h);
    (void)pattern;
    strncpy(h->path, (tmp && *tmp) ? tmp : "/tmp", sizeof h->path - 1);
    h->dir = opendir(h->path);
    if (h->dir == NULL || !next_socket(h, data)) {
        if (h->dir)
            closedir(h->dir);
        free(h);
        return INVALID_HANDLE_VALUE;
    }
    return (intptr_t)h;
}

int FindNextFileW(intptr_t handle, find_data *data)
{
    return next_socket((find_handle *)handle, data);
}

int FindClose(intptr_t handle)
{
    find_handle *h = (find_handle *)handle;
    closedir(h->dir);
    free(h);
    return 1;
}

typedef void *(*open_display_fn)(const char *);
typedef int (*flush_fn)(void *);
typedef int (*create_graphics_fn)(unsigned long, void *, void **);
typedef int (*delete_graphics_fn)(void *);

static void *display;
static flush_fn x_flush;
static create_graphics_fn create_graphics;
static delete_graphics_fn delete_graphics;

/*
 * The X display of Mono's own windowing (System.Windows.Forms.XplatUIX11.DisplayHandle), read
 * through the embedding API of the runtime this library is loaded into: drawing on the same
 * connection keeps it in order after Mono's own painting of the window.
 */
static void *mono_display(void)
{
    typedef void *(*fn1)(const char *);
    typedef void *(*fn3)(void *, const char *, const char *);
    typedef void *(*fn2)(void *, const char *);
    typedef void *(*fn0)(void);
    typedef void *(*vtable_fn)(void *, void *);
    typedef void (*get_fn)(void *, void *, void *);
    void *image = ((fn1)dlsym(RTLD_DEFAULT, "mono_image_loaded"))("System.Windows.Forms");
    void *klass, *field, *vtable, *value = NULL;
    if (image == NULL)
        return NULL;
    klass = ((fn3)dlsym(RTLD_DEFAULT, "mono_class_from_name"))(image, "System.Windows.Forms", "XplatUIX11");
    if (klass == NULL)
        return NULL;
    field = ((fn2)dlsym(RTLD_DEFAULT, "mono_class_get_field_from_name"))(klass, "DisplayHandle");
    vtable = ((vtable_fn)dlsym(RTLD_DEFAULT, "mono_class_vtable"))(((fn0)dlsym(RTLD_DEFAULT, "mono_domain_get"))(), klass);
    if (field == NULL || vtable == NULL)
        return NULL;
    ((get_fn)dlsym(RTLD_DEFAULT, "mono_field_static_get_value"))(vtable, field, &value);
    return value;
}

static int load(void)
{
    if (display == NULL) {
        void *x11 = dlopen("libX11.so.6", RTLD_NOW);
        void *gdiplus = dlopen("libgdiplus.so.0", RTLD_NOW);
        if (x11 == NULL || gdiplus == NULL)
            return 0;
        x_flush = (flush_fn)dlsym(x11, "XFlush");
        create_graphics = (create_graphics_fn)dlsym(gdiplus, "GdipCreateFromXDrawable_linux");
        delete_graphics = (delete_graphics_fn)dlsym(gdiplus, "GdipDeleteGraphics");
        display = mono_display();
        if (display == NULL)
            display = ((open_display_fn)dlsym(x11, "XOpenDisplay"))(NULL);
    }
    return display != NULL && create_graphics != NULL;
}

void *GetWindowDC(intptr_t hwnd)
{
    void *graphics = NULL;
    if (!load() || create_graphics((unsigned long)hwnd, display, &graphics) != 0)
        return NULL;
    return graphics;
}

intptr_t ReleaseDC(intptr_t hwnd, void *hdc)
{
    (void)hwnd;
    if (hdc != NULL) {
        delete_graphics(hdc);
        x_flush(display);
    }
    return 1;
}
