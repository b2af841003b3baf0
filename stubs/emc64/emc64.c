/* Stand-in for the native monitor-control library emc64: the EmCtrl* functions that ZenlaLio.Emc
 * (and the Windows program's Libs.Libemc.NativeMethods) call, over monitors simulated in memory
 * (monitors.c). What is set reads back; a function a monitor lacks answers EM_UNSUPPORTED; an
 * unknown serial/product or a value out of the monitor's range answers EM_FAILED. Every call holds
 * one mutex, so the library is thread-safe whatever SetThreadUnsafeOption says. */
#include "emc64.h"
#include <math.h>
#include <stdio.h>
#include <string.h>

#define S const char* serial, const char* product
#define HAS(m, f) (!((m)->lacks & (1u << (f))))

static uint32_t found_count;
static EM_BOOL thread_unsafe;

static MONITOR* lookup(const char* serial, const char* product)
{
    monitors_load();
    for (uint32_t i = 0; i < monitor_count; i++)
        if (serial && product && !strcmp(monitors[i].serial, serial) && !strcmp(monitors[i].product, product))
            return &monitors[i];
    return NULL;
}

/* BEGIN(f) ... END: runs the body with m set when the monitor exists and has feature f. */
#define BEGIN(f) \
    pthread_mutex_lock(&monitors_lock); \
    MONITOR* m = lookup(serial, product); \
    EM_ERROR r = !m ? EM_FAILED : !HAS(m, f) ? EM_UNSUPPORTED : EM_SUCCESS; \
    if (r == EM_SUCCESS) {
#define END } pthread_mutex_unlock(&monitors_lock); return r;

#define SUPPORTED(name, f) EM_BOOL EmCtrlSupported##name(S) { \
    pthread_mutex_lock(&monitors_lock); MONITOR* m = lookup(serial, product); \
    EM_BOOL ok = m && HAS(m, f); pthread_mutex_unlock(&monitors_lock); return ok; }
#define GET(name, f, T, field) EM_ERROR EmCtrlGet##name(S, T* v) { BEGIN(f) *v = m->field; END }
#define SET(name, f, T, field, valid) EM_ERROR EmCtrlSet##name(S, T v) { BEGIN(f) \
    if (valid) m->field = v; else r = EM_FAILED; END }
#define BOOL_FEATURE(name, f, field) SUPPORTED(name, f) GET(name, f, EM_BOOL, field) SET(name, f, EM_BOOL, field, 1)

/* session */
uint32_t EmCtrlGetVersion(void) { return 0x00010000; }
EM_ERROR EmCtrlSetThreadUnsafeOption(EM_BOOL unsafe_) { thread_unsafe = unsafe_; return EM_SUCCESS; }
uint32_t EmCtrlFind(const int32_t* pass, uint32_t pass_size)
{
    (void)pass; (void)pass_size;
    pthread_mutex_lock(&monitors_lock);
    monitors_load();
    found_count = monitor_count;
    pthread_mutex_unlock(&monitors_lock);
    return found_count;
}
EM_ERROR EmCtrlRelease(void)
{
    pthread_mutex_lock(&monitors_lock); found_count = 0; pthread_mutex_unlock(&monitors_lock);
    return EM_SUCCESS;
}
EM_ERROR EmCtrlGetSerialProduct(uint32_t index, char* serial, char* product)
{
    EM_ERROR r = EM_FAILED;
    pthread_mutex_lock(&monitors_lock);
    if (index < found_count) {
        /* callers may pass 16-character buffers */
        snprintf(serial, 17, "%s", monitors[index].serial);
        snprintf(product, 17, "%s", monitors[index].product);
        r = EM_SUCCESS;
    }
    pthread_mutex_unlock(&monitors_lock);
    return r;
}
EM_ERROR EmCtrlSave(S, int32_t save_parameter) { (void)save_parameter; BEGIN(F_COUNT) END }
EM_ERROR EmCtrlReset(S, int32_t reset_parameter)
{
    BEGIN(F_COUNT) if (reset_parameter == EMC_RESET_COLOR) monitor_reset_color(m); else r = EM_FAILED; END
}

/* input */
static int has_port(const MONITOR* m, int32_t port)
{
    for (uint32_t i = 0; i < m->port_count; i++) if (m->ports[i] == port) return 1;
    return 0;
}
SUPPORTED(InputPort, F_INPUTPORT)
GET(InputPort, F_INPUTPORT, int32_t, port)
SET(InputPort, F_INPUTPORT, int32_t, port, has_port(m, v))
EM_ERROR EmCtrlGetPortName(S, int32_t port, char* name, uint32_t* size)
{
    static const char* const names[EMC_IP_COUNT] = {
        "", "D-SUB", "D-SUB 2", "DVI", "DVI 2", "DisplayPort", "DisplayPort 2", "HDMI", "HDMI 2" };
    BEGIN(F_INPUTPORT)
        if (!has_port(m, port)) r = EM_UNSUPPORTED;
        else { snprintf(name, *size, "%s", names[port]); *size = (uint32_t)strlen(names[port]) + 1; }
    END
}
SUPPORTED(InputSignalMode, F_SIGNALMODE)
EM_ERROR EmCtrlGetInputSignalMode(S, int32_t* mode) { BEGIN(F_SIGNALMODE) *mode = m->power ? EMC_ISM_ACTIVE : EMC_ISM_UNKNOWN; END }

/* split display */
#define MODE_OK(mode) ((mode) >= 0 && (mode) < EMC_SPLIT_DISPLAY_MODE_COUNT)
SUPPORTED(SplitDisplayMode, F_SPLITMODE)
GET(SplitDisplayMode, F_SPLITMODE, int32_t, split_mode)
SET(SplitDisplayMode, F_SPLITMODE, int32_t, split_mode,
    v == EMC_SPLIT_DISPLAY_MODE_SINGLE || (MODE_OK(v) && m->split_layouts[v] != 0))
SUPPORTED(SplitDisplaySettings, F_SPLITSETTINGS)
SUPPORTED(SplitDisplaySettingsUSBWindow, F_SPLITUSB)
EM_ERROR EmCtrlGetSupportedSplitDisplayLayout(S, int32_t mode, uint32_t* layout_flags)
{
    BEGIN(F_SPLITSETTINGS) if (MODE_OK(mode)) *layout_flags = m->split_layouts[mode]; else r = EM_FAILED; END
}
EM_ERROR EmCtrlSetSplitDisplaySettings(S, int32_t mode, EMC_SPLIT_DISPLAY_SETTINGS settings, const int32_t* ports, uint32_t port_count)
{
    BEGIN(F_SPLITSETTINGS)
        if (!MODE_OK(mode) || port_count > EMC_SPLIT_PORTS ||
            (settings.layout != 0 && !(m->split_layouts[mode] & (uint32_t)settings.layout))) r = EM_FAILED;
        for (uint32_t i = 0; r == EM_SUCCESS && i < port_count; i++)
            if (ports[i] != EMC_IP_UNDEFINED && !has_port(m, ports[i])) r = EM_FAILED;
        if (r == EM_SUCCESS) {
            m->split_settings[mode] = settings;
            memcpy(m->split_ports[mode], ports, port_count * sizeof *ports);
            m->split_port_count[mode] = port_count;
        }
    END
}
EM_ERROR EmCtrlGetSplitDisplaySettings(S, int32_t mode, EMC_SPLIT_DISPLAY_SETTINGS* settings, int32_t* ports, uint32_t* port_count)
{
    BEGIN(F_SPLITSETTINGS)
        if (!MODE_OK(mode) || *port_count < m->split_port_count[mode]) r = EM_FAILED;
        else {
            *settings = m->split_settings[mode];
            memcpy(ports, m->split_ports[mode], m->split_port_count[mode] * sizeof *ports);
            *port_count = m->split_port_count[mode];
        }
    END
}
BOOL_FEATURE(EnableWholeWindowColorSetting, F_WHOLEWINDOW, whole_window)
SUPPORTED(EVActiveWindow, F_ACTIVEWINDOW)
EM_ERROR EmCtrlGetEVActiveWindow(S, int32_t* window)
{
    BEGIN(F_ACTIVEWINDOW)
        if (m->split_mode == EMC_SPLIT_DISPLAY_MODE_SINGLE) r = EM_UNSUPPORTED_IN_MODE; else *window = m->active_window;
    END
}
SET(EVActiveWindow, F_ACTIVEWINDOW, int32_t, active_window, v >= 0 && v < EMC_SPLIT_PORTS)

/* colour mode */
static int has_mode(const MONITOR* m, int32_t mode)
{
    for (uint32_t i = 0; i < m->mode_count; i++) if (m->modes[i] == mode) return 1;
    return 0;
}
/* user-adjustable modes: Custom, User1, User2 */
static int is_user_mode(int32_t mode) { return mode == EMC_FC_CUSTOM || mode == 22 || mode == 23; }
SUPPORTED(FineContrast, F_FINECONTRAST)
int32_t EmCtrlGetFineContrastCount(S)
{
    pthread_mutex_lock(&monitors_lock); MONITOR* m = lookup(serial, product);
    int32_t n = m && HAS(m, F_FINECONTRAST) ? (int32_t)m->mode_count : 0;
    pthread_mutex_unlock(&monitors_lock); return n;
}
EM_ERROR EmCtrlEnumFineContrast(S, uint32_t index, int32_t* mode)
{
    BEGIN(F_FINECONTRAST) if (index < m->mode_count) *mode = m->modes[index]; else r = EM_NO_MORE_DATA; END
}
EM_ERROR EmCtrlGetFCInformation(S, int32_t mode, EMC_FC_INFORMATION* info)
{
    BEGIN(F_FINECONTRAST)
        if (!has_mode(m, mode)) r = EM_FAILED;
        else {
            int fixed = mode == EMC_FC_SRGB || mode == EMC_FC_DICOMCB;
            memset(info, 0, sizeof *info);
            info->flgBrightness = 1;
            info->flgContrast = !fixed;
            info->flgColortemperature = !fixed;
            info->flgGamma = is_user_mode(mode) || mode == EMC_FC_MOVIE;
            info->flgGain = is_user_mode(mode);
            info->flgSaturation = info->flgHue = info->flgSharpness = info->flgBlackLevel =
                info->flg6ColorsAdjustment = is_user_mode(mode);
            info->flgReset = 1;
        }
    END
}
GET(FineContrast, F_FINECONTRAST, int32_t, mode)
SET(FineContrast, F_FINECONTRAST, int32_t, mode, has_mode(m, v))
EM_BOOL EmCtrlSupportedFCFunctionExtension(S, int32_t mode, int32_t function)
{
    pthread_mutex_lock(&monitors_lock); MONITOR* m = lookup(serial, product);
    EM_BOOL ok = m && has_mode(m, mode) && mode != EMC_FC_SRGB && mode != EMC_FC_DICOMCB &&
        (function == EMC_FC_FUNCTION_AUTO_ECOVIEW ? HAS(m, F_AUTOECOVIEW) :
         function == EMC_FC_FUNCTION_ECOVIEW_OPTIMIZER2 ? HAS(m, F_OPTIMIZER) : 0);
    pthread_mutex_unlock(&monitors_lock); return ok;
}

/* brightness / contrast / temperature / gamma / gain */
SUPPORTED(Brightness, F_BRIGHTNESS)
GET(BrightnessForStep, F_BRIGHTNESS, uint32_t, brightness)
SET(BrightnessForStep, F_BRIGHTNESS, uint32_t, brightness, v <= m->brightness_max)
EM_ERROR EmCtrlGetBrightnessForPercentage(S, double* v) { BEGIN(F_BRIGHTNESS) *v = (double)m->brightness / m->brightness_max; END }
EM_ERROR EmCtrlSetBrightnessForPercentage(S, double v)
{
    BEGIN(F_BRIGHTNESS) if (v >= 0 && v <= 1) m->brightness = (uint32_t)lround(v * m->brightness_max); else r = EM_FAILED; END
}
SUPPORTED(Contrast, F_CONTRAST)
EM_ERROR EmCtrlGetRangeContrastForStep(S, uint32_t* max, uint32_t* min, uint32_t* step)
{
    BEGIN(F_CONTRAST) *max = m->contrast_max; *min = m->contrast_min; *step = m->contrast_step; END
}
GET(ContrastForStep, F_CONTRAST, uint32_t, contrast)
SET(ContrastForStep, F_CONTRAST, uint32_t, contrast, v >= m->contrast_min && v <= m->contrast_max)
EM_ERROR EmCtrlGetContrastForPercentage(S, double* v)
{
    BEGIN(F_CONTRAST) *v = (double)(m->contrast - m->contrast_min) / (m->contrast_max - m->contrast_min); END
}
EM_ERROR EmCtrlSetContrastForPercentage(S, double v)
{
    BEGIN(F_CONTRAST)
        if (v >= 0 && v <= 1) m->contrast = m->contrast_min + (uint32_t)lround(v * (m->contrast_max - m->contrast_min));
        else r = EM_FAILED;
    END
}
SUPPORTED(ColorTemperature, F_COLORTEMP)
GET(ColorTemperature, F_COLORTEMP, uint32_t, color_temp)
SET(ColorTemperature, F_COLORTEMP, uint32_t, color_temp, v == 0 || (v >= 4000 && v <= 10000 && v % 500 == 0))
SUPPORTED(Gamma, F_GAMMA)
EM_ERROR EmCtrlEnumGamma(S, uint32_t index, double* v)
{
    BEGIN(F_GAMMA) if (index < m->gamma_count) *v = m->gammas[index]; else r = EM_NO_MORE_DATA; END
}
GET(Gamma, F_GAMMA, double, gamma)
EM_ERROR EmCtrlSetGamma(S, double v)
{
    BEGIN(F_GAMMA)
        r = EM_FAILED;
        for (uint32_t i = 0; i < m->gamma_count; i++) if (fabs(m->gammas[i] - v) < 0.01) { m->gamma = m->gammas[i]; r = EM_SUCCESS; }
    END
}
SUPPORTED(Gain, F_GAIN)
EM_ERROR EmCtrlGetRangeGain(S, int32_t* min, int32_t* max) { BEGIN(F_GAIN) *min = m->gain_min; *max = m->gain_max; END }
EM_ERROR EmCtrlGetGain(S, uint32_t* v, int32_t rgb) { BEGIN(F_GAIN) if (rgb >= 0 && rgb < 3) *v = m->gain[rgb]; else r = EM_FAILED; END }
EM_ERROR EmCtrlSetGain(S, uint32_t v, int32_t rgb)
{
    BEGIN(F_GAIN)
        if (rgb >= 0 && rgb < 3 && (int64_t)v >= m->gain_min && (int64_t)v <= m->gain_max) m->gain[rgb] = v; else r = EM_FAILED;
    END
}
SUPPORTED(GainDefinition, F_GAINDEF)
EM_ERROR EmCtrlGetGainDefinition(S, EMC_GAIN_DEFINITION* defs)
{
    BEGIN(F_GAINDEF)
        /* entry 0: no temperature; then 4000 K .. 10000 K in 500 K steps; the rest stays zero */
        memset(defs, 0, EMC_GAIN_DEFINITION_COUNT * sizeof *defs);
        uint32_t g = (uint32_t)m->gain_max;
        defs[0] = (EMC_GAIN_DEFINITION){ 0, g, g, g };
        for (uint32_t i = 1, k = 4000; k <= 10000; i++, k += 500)
            defs[i] = (EMC_GAIN_DEFINITION){ k, k <= 6500 ? g : g * 6500 / k, g * 95 / 100, k >= 6500 ? g : g * k / 6500 };
    END
}

/* eco */
BOOL_FEATURE(BrightRegulator, F_AUTOECOVIEW, auto_ecoview)
SUPPORTED(AutoEcoViewSettings, F_AEVSETTINGS)
GET(AutoEcoViewSettings, F_AEVSETTINGS, EMC_AUTOECOVIEW_SETTINGS, aev)
SET(AutoEcoViewSettings, F_AEVSETTINGS, EMC_AUTOECOVIEW_SETTINGS, aev, v.maxPointBrightness <= m->brightness_max)
SUPPORTED(AutoEcoViewSettingsV2, F_AEVSETTINGS2)
GET(AutoEcoViewSettingsV2, F_AEVSETTINGS2, EMC_AUTOECOVIEW_SETTINGS_V2, aev2)
SET(AutoEcoViewSettingsV2, F_AEVSETTINGS2, EMC_AUTOECOVIEW_SETTINGS_V2, aev2, v.brightPointBrightness <= m->brightness_max)
SUPPORTED(EcoViewOptimizer, F_OPTIMIZER)
GET(EcoViewOptimizerEnable, F_OPTIMIZER, EM_BOOL, optimizer)
SET(EcoViewOptimizerEnable, F_OPTIMIZER, EM_BOOL, optimizer, 1)
EM_ERROR EmCtrlGetEcoViewOptimizerStatus(S, EM_BOOL* adjustable)
{
    BEGIN(F_OPTIMIZER) *adjustable = m->brightness < m->brightness_max; END
}
BOOL_FEATURE(EcoViewSense, F_SENSE, sense)

/* audio / power / misc */
SUPPORTED(AudioVolume, F_AUDIO)
GET(AudioVolume, F_AUDIO, uint64_t, volume)
SET(AudioVolume, F_AUDIO, uint64_t, volume, v <= 100)
BOOL_FEATURE(Power, F_POWER, power)
BOOL_FEATURE(PowerSaveSetting, F_POWERSAVE, power_save)
BOOL_FEATURE(CompatibilityMode, F_COMPAT, compat)
SUPPORTED(USBPowerDelivery, F_USBPD)
GET(USBPowerDelivery, F_USBPD, int32_t, usb_pd)
SUPPORTED(KeyLockSetting, F_KEYLOCK)
GET(KeyLockState, F_KEYLOCK, int32_t, key_lock)
SET(KeyLockState, F_KEYLOCK, int32_t, key_lock, v == EMC_KEYLOCK_OFF || v == EMC_KEYLOCK_ON)
EM_ERROR EmCtrlShowIndicatorOSD(S, int32_t* key_lock_state) { BEGIN(F_KEYLOCK) *key_lock_state = m->key_lock; END }
EM_ERROR EmCtrlHideIndicatorOSD(S, int32_t key_lock_state)
{
    BEGIN(F_KEYLOCK) if (key_lock_state == EMC_KEYLOCK_OFF || key_lock_state == EMC_KEYLOCK_ON) m->key_lock = key_lock_state; else r = EM_FAILED; END
}
SUPPORTED(FactoryPanelLuminance, F_PANELLUM)
GET(FactoryPanelLuminance, F_PANELLUM, EMC_FACTORY_PANEL_LUMINANCE, luminance)
GET(BrightnessCurveType, F_BRIGHTTABLE, int32_t, curve)
SUPPORTED(BrightnessTable, F_BRIGHTTABLE)
EM_ERROR EmCtrlGetBrightnessTable(S, uint32_t* table, uint32_t* size)
{
    BEGIN(F_BRIGHTTABLE)
        /* measured luminance per brightness step 0..brightness_max; never zero */
        uint32_t n = m->brightness_max + 1 < *size ? m->brightness_max + 1 : *size;
        for (uint32_t i = 0; i < n; i++) {
            double x = (double)i / m->brightness_max;
            table[i] = 1 + (uint32_t)lround(1000 * (m->curve ? pow(x, 2.2) : x));
        }
        *size = n;
    END
}
