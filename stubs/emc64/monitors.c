/* Stand-in for the monitors that the native libraries emc64 and minfo2 reach: the monitor list,
 * read from the file that the environment variable EMC64_MONITORS names. One monitor per line,
 * space-separated key=value pairs, '#' starts a comment. Keys (all but serial/product optional):
 *   serial=S product=P manufacturer=M product_code=N display_id=N
 *   x= y= width= height= rotation=0|90|180|270 primary=0|1         (its screen in the display list)
 *   ports=DP1,HDMI1 (DSUB1 DSUB2 DVI1 DVI2 DP1 DP2 HDMI1 HDMI2)     port=DP1 (current)
 *   modes=0,2,22 (colour modes, FineContrast numbers; first = current)
 *   brightness=N brightness_max=N contrast=N contrast_range=MIN-MAX contrast_step=N color_temp=K
 *   gammas=1.8,2.2 gamma=2.2 gain_range=MIN-MAX gain=R,G,B volume=N luminance=R,G,B
 *   split_layouts=F0,F1,F2,F3,F4 (layout bit mask per split mode Single,PinP,PbyP,3PbyP,4PbyP)
 *   curve=0|1 (brightness curve: linear, gamma)
 *   lacks=feature,... (names in feature_names: the monitor does not have these functions) */
#include "emc64.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

const char* const feature_names[F_COUNT] = {
    "inputport", "signalmode", "splitmode", "splitsettings", "splitusb", "wholewindow", "activewindow",
    "finecontrast", "brightness", "contrast", "colortemp", "gamma", "gain", "gaindef", "autoecoview",
    "aevsettings", "aevsettings2", "optimizer", "sense", "audio", "power", "powersave", "compat", "usbpd",
    "keylock", "panellum", "brighttable" };
static const char* const port_names[EMC_IP_COUNT] = {
    "", "DSUB1", "DSUB2", "DVI1", "DVI2", "DP1", "DP2", "HDMI1", "HDMI2" };

MONITOR monitors[MAX_MONITORS];
static MONITOR initial[MAX_MONITORS];
uint32_t monitor_count;
pthread_mutex_t monitors_lock = PTHREAD_MUTEX_INITIALIZER;
static char loaded_from[1024];

static int port_of(const char* name)
{
    for (int i = 1; i < EMC_IP_COUNT; i++) if (strcmp(name, port_names[i]) == 0) return i;
    return EMC_IP_UNDEFINED;
}

/* Splits v at ',' (or '-' for ranges) into at most n numbers; returns how many. */
static uint32_t numbers(const char* v, const char* sep, double* out, uint32_t n)
{
    char buf[256]; uint32_t c = 0;
    snprintf(buf, sizeof buf, "%s", v);
    for (char* t = strtok(buf, sep); t && c < n; t = strtok(NULL, sep)) out[c++] = strtod(t, NULL);
    return c;
}

static void set_key(MONITOR* m, const char* k, const char* v)
{
    double d[32]; uint32_t c;
    if (!strcmp(k, "serial")) snprintf(m->serial, sizeof m->serial, "%s", v);
    else if (!strcmp(k, "product")) snprintf(m->product, sizeof m->product, "%s", v);
    else if (!strcmp(k, "manufacturer")) snprintf(m->manufacturer, sizeof m->manufacturer, "%s", v);
    else if (!strcmp(k, "product_code")) m->product_code = strtoul(v, NULL, 0);
    else if (!strcmp(k, "display_id")) m->display_id = strtoul(v, NULL, 0);
    else if (!strcmp(k, "x")) m->x = atoi(v);
    else if (!strcmp(k, "y")) m->y = atoi(v);
    else if (!strcmp(k, "width")) m->width = atoi(v);
    else if (!strcmp(k, "height")) m->height = atoi(v);
    else if (!strcmp(k, "rotation")) m->rotation = atoi(v);
    else if (!strcmp(k, "primary")) m->primary = atoi(v);
    else if (!strcmp(k, "port")) m->port = port_of(v);
    else if (!strcmp(k, "ports")) {
        char buf[256]; m->port_count = 0;
        snprintf(buf, sizeof buf, "%s", v);
        for (char* t = strtok(buf, ","); t && m->port_count < EMC_IP_COUNT; t = strtok(NULL, ","))
            if (port_of(t) != EMC_IP_UNDEFINED) m->ports[m->port_count++] = port_of(t);
    }
    else if (!strcmp(k, "modes")) {
        m->mode_count = numbers(v, ",", d, 32);
        for (uint32_t i = 0; i < m->mode_count; i++) m->modes[i] = (int32_t)d[i];
    }
    else if (!strcmp(k, "brightness")) m->brightness = strtoul(v, NULL, 0);
    else if (!strcmp(k, "brightness_max")) m->brightness_max = strtoul(v, NULL, 0);
    else if (!strcmp(k, "contrast")) m->contrast = strtoul(v, NULL, 0);
    else if (!strcmp(k, "contrast_range") && numbers(v, "-", d, 2) == 2) { m->contrast_min = d[0]; m->contrast_max = d[1]; }
    else if (!strcmp(k, "contrast_step")) m->contrast_step = strtoul(v, NULL, 0);
    else if (!strcmp(k, "color_temp")) m->color_temp = strtoul(v, NULL, 0);
    else if (!strcmp(k, "gammas")) m->gamma_count = numbers(v, ",", m->gammas, 8);
    else if (!strcmp(k, "gamma")) m->gamma = strtod(v, NULL);
    else if (!strcmp(k, "gain_range") && numbers(v, "-", d, 2) == 2) { m->gain_min = d[0]; m->gain_max = d[1]; }
    else if (!strcmp(k, "gain") && numbers(v, ",", d, 3) == 3) for (int i = 0; i < 3; i++) m->gain[i] = d[i];
    else if (!strcmp(k, "curve")) m->curve = atoi(v);
    else if (!strcmp(k, "volume")) m->volume = strtoul(v, NULL, 0);
    else if (!strcmp(k, "luminance") && numbers(v, ",", d, 3) == 3) {
        m->luminance.red = d[0]; m->luminance.green = d[1]; m->luminance.blue = d[2];
    }
    else if (!strcmp(k, "split_layouts") && (c = numbers(v, ",", d, EMC_SPLIT_DISPLAY_MODE_COUNT)) > 0)
        for (uint32_t i = 0; i < c; i++) m->split_layouts[i] = (uint32_t)d[i];
    else if (!strcmp(k, "lacks")) {
        char buf[256];
        snprintf(buf, sizeof buf, "%s", v);
        for (char* t = strtok(buf, ","); t; t = strtok(NULL, ","))
            for (int f = 0; f < F_COUNT; f++) if (!strcmp(t, feature_names[f])) m->lacks |= 1u << f;
    }
}

static void defaults(MONITOR* m, uint32_t index)
{
    memset(m, 0, sizeof *m);
    snprintf(m->manufacturer, sizeof m->manufacturer, "SIM");
    m->display_id = index + 1;
    m->x = (int32_t)index * 1920; m->width = 1920; m->height = 1080; m->primary = index == 0;
    m->ports[0] = EMC_IP_DP1; m->ports[1] = EMC_IP_HDMI1; m->port_count = 2;
    m->modes[0] = 22 /* User1 */; m->modes[1] = EMC_FC_TEXT; m->modes[2] = EMC_FC_MOVIE; m->modes[3] = EMC_FC_SRGB;
    m->mode_count = 4;
    m->brightness = 100; m->brightness_max = 200;
    m->contrast = 50; m->contrast_max = 100; m->contrast_step = 1;
    m->color_temp = 6500;
    m->gammas[0] = 1.8; m->gammas[1] = 2.0; m->gammas[2] = 2.2; m->gamma_count = 3; m->gamma = 2.2;
    m->gain_max = 255; m->gain[0] = m->gain[1] = m->gain[2] = 255;
    m->power = 1; m->volume = 30; m->curve = 1;
    m->aev.maxPointBrightness = 150; m->aev.maxPointAmbientLightLevel = 2;
    m->aev.minPointBrightness = 50; m->aev.inflectionPointBrightness = 100; m->aev.inflectionPointAmbientLight = 1;
    m->aev2.brightPointBrightness = 150; m->aev2.brightPointAmbientLight = 400;
    m->aev2.darkPointBrightness = 50; m->aev2.darkPointAmbientLight = 10;
    m->luminance.red = 80; m->luminance.green = 250; m->luminance.blue = 30;
}

void monitors_load(void)
{
    const char* path = getenv("EMC64_MONITORS");
    if (!path) path = "";
    if (monitor_count > 0 && strcmp(path, loaded_from) == 0) return;
    snprintf(loaded_from, sizeof loaded_from, "%s", path);
    monitor_count = 0;
    FILE* f = *path ? fopen(path, "r") : NULL;
    if (!f) return;
    char line[1024];
    while (monitor_count < MAX_MONITORS && fgets(line, sizeof line, f)) {
        char* hash = strchr(line, '#');
        if (hash) *hash = 0;
        MONITOR* m = &monitors[monitor_count];
        defaults(m, monitor_count);
        char* save;
        for (char* t = strtok_r(line, " \t\r\n", &save); t; t = strtok_r(NULL, " \t\r\n", &save)) {
            char* eq = strchr(t, '=');
            if (eq) { *eq = 0; set_key(m, t, eq + 1); }
        }
        if (!m->serial[0] || !m->product[0]) continue;
        if (m->port == EMC_IP_UNDEFINED) m->port = m->ports[0];
        m->mode = m->modes[0];
        initial[monitor_count] = *m;
        monitor_count++;
    }
    fclose(f);
}

void monitor_reset_color(MONITOR* m)
{
    const MONITOR* i = &initial[m - monitors];
    m->mode = i->mode; m->brightness = i->brightness; m->contrast = i->contrast; m->color_temp = i->color_temp;
    m->gamma = i->gamma; memcpy(m->gain, i->gain, sizeof m->gain);
}
