/* Stand-in for the native display-list library minfo2 (screens with their EDID data) that
 * ZenlaLio.MInfo2.MiScreen reads: one screen per monitor of the EMC64_MONITORS file (monitors.c),
 * with the geometry, rotation and EDID fields given there. */
#include "emc64.h"
#include <stdio.h>
#include <string.h>

int32_t MiGetScreenCount(void)
{
    pthread_mutex_lock(&monitors_lock);
    monitors_load();
    int32_t n = (int32_t)monitor_count;
    pthread_mutex_unlock(&monitors_lock);
    return n;
}

EM_ERROR MiGetScreen(int32_t index, MI_SCREEN* screen)
{
    EM_ERROR r = EM_NO_MORE_DATA;
    pthread_mutex_lock(&monitors_lock);
    monitors_load();
    if (index >= 0 && (uint32_t)index < monitor_count) {
        const MONITOR* m = &monitors[index];
        memset(screen, 0, sizeof *screen);
        screen->x = m->x; screen->y = m->y; screen->width = m->width; screen->height = m->height;
        screen->rotation = m->rotation; screen->primary = m->primary;
        screen->productCode = m->product_code; screen->displayId = m->display_id;
        snprintf(screen->manufacturer, sizeof screen->manufacturer, "%s", m->manufacturer);
        snprintf(screen->product, sizeof screen->product, "%s", m->product);
        snprintf(screen->serial, sizeof screen->serial, "%s", m->serial);
        r = EM_SUCCESS;
    }
    pthread_mutex_unlock(&monitors_lock);
    return r;
}
