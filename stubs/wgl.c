/* Stand-in for the parts of Windows' gdi32 and opengl32 (WGL) that the game calls off Windows:
   a window's DC, its pixel format, SwapBuffers and the wgl context calls, done with GLX on the
   X11 window that Mono's WinForms gives as a form's Handle. The drawing itself is Mesa's libGL. */
#include <GL/glx.h>
#include <X11/Xlib.h>
#include <stdlib.h>
#include <string.h>

typedef struct { Display *dpy; Window win; XVisualInfo *vi; } DC;

static Display *shared;

static Display *display(void)
{
    if (!shared) shared = XOpenDisplay(NULL);
    return shared;
}

void *GetDC(void *hwnd)
{
    if (!display()) return NULL;
    DC *dc = calloc(1, sizeof(DC));
    dc->dpy = shared;
    dc->win = (Window)hwnd;
    return dc;
}

int ReleaseDC(void *hwnd, DC *dc)
{
    if (!dc) return 0;
    if (dc->vi) XFree(dc->vi);
    free(dc);
    return 1;
}

static XVisualInfo *visual(Display *dpy, VisualID id)
{
    XVisualInfo tmpl;
    int n;
    tmpl.visualid = id;
    return XGetVisualInfo(dpy, VisualIDMask, &tmpl, &n);
}

/* The format is the window's own visual (another one would not match the window), when it can
   do OpenGL with a double buffer. */
int ChoosePixelFormat(DC *dc, void *pfd)
{
    XWindowAttributes a;
    if (!XGetWindowAttributes(dc->dpy, dc->win, &a)) return 0;
    VisualID id = XVisualIDFromVisual(a.visual);
    XVisualInfo *vi = visual(dc->dpy, id);
    int gl = 0, dbl = 0;
    if (vi)
    {
        glXGetConfig(dc->dpy, vi, GLX_USE_GL, &gl);
        glXGetConfig(dc->dpy, vi, GLX_DOUBLEBUFFER, &dbl);
        XFree(vi);
    }
    return gl && dbl ? (int)id : 0;
}

int SetPixelFormat(DC *dc, int format, void *pfd)
{
    if (dc->vi) XFree(dc->vi);
    dc->vi = visual(dc->dpy, (VisualID)format);
    return dc->vi != NULL;
}

int SwapBuffers(DC *dc)
{
    glXSwapBuffers(dc->dpy, dc->win);
    return 1;
}

void *wglCreateContext(DC *dc)
{
    return dc->vi ? glXCreateContext(dc->dpy, dc->vi, NULL, True) : NULL;
}

int wglMakeCurrent(DC *dc, GLXContext ctx)
{
    if (!dc) return display() && glXMakeCurrent(shared, None, NULL);
    return glXMakeCurrent(dc->dpy, dc->win, ctx);
}

int wglDeleteContext(GLXContext ctx)
{
    if (!display() || !ctx) return 0;
    glXDestroyContext(shared, ctx);
    return 1;
}

/* GLX has no WGL extensions: those names are not found; GL's own come from GLX. */
void *wglGetProcAddress(const char *name)
{
    if (strncmp(name, "wgl", 3) == 0) return NULL;
    return (void *)glXGetProcAddressARB((const GLubyte *)name);
}
