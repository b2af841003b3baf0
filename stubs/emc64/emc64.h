/* Stand-in for the native monitor-control library emc64 (the EmCtrl* API) and the display-list
 * library minfo2: shared declarations. Monitors are simulated in memory; which monitors exist is
 * read from the file named by the environment variable EMC64_MONITORS (see monitors.c). */
#ifndef EMC64_H
#define EMC64_H
#include <stdint.h>
#include <pthread.h>

typedef uint32_t EM_ERROR;
enum { EM_SUCCESS = 0, EM_FAILED = 1, EM_UNSUPPORTED = 2, EM_CANCELED = 3, EM_NO_MORE_DATA = 4,
       EM_UNSUPPORTED_IN_MODE = 5 };
typedef int32_t EM_BOOL;

/* enum values (32-bit) */
enum { EMC_IP_UNDEFINED, EMC_IP_DSUB1, EMC_IP_DSUB2, EMC_IP_DVI1, EMC_IP_DVI2, EMC_IP_DP1, EMC_IP_DP2,
       EMC_IP_HDMI1, EMC_IP_HDMI2, EMC_IP_COUNT };
enum { EMC_ISM_UNKNOWN = 0, EMC_ISM_ACTIVE = 1 };
enum { EMC_SPLIT_DISPLAY_MODE_SINGLE, EMC_SPLIT_DISPLAY_MODE_PINP, EMC_SPLIT_DISPLAY_MODE_2PBYP,
       EMC_SPLIT_DISPLAY_MODE_3PBYP, EMC_SPLIT_DISPLAY_MODE_4PBYP, EMC_SPLIT_DISPLAY_MODE_COUNT };
enum { EMC_FC_TEXT = 0, EMC_FC_MOVIE = 2, EMC_FC_CUSTOM = 3, EMC_FC_SRGB = 4, EMC_FC_DICOMCB = 8,
       EMC_FC_UNDEFINED = -1 };
enum { EMC_FC_FUNCTION_AUTO_ECOVIEW = 0, EMC_FC_FUNCTION_ECOVIEW_OPTIMIZER2 = 5 };
enum { EMC_PARAM_R, EMC_PARAM_G, EMC_PARAM_B };
enum { EMC_RESET_COLOR = 0 };
enum { EMC_KEYLOCK_OFF = 0, EMC_KEYLOCK_ON = 1 };

typedef struct { EM_BOOL flgBrightness, flgContrast, flgColortemperature, flgGamma, flgSaturation, flgHue,
                 flgGain, flgEXContrast, flgSharpness, flgBlackLevel, flg6ColorsAdjustment, flgReset; } EMC_FC_INFORMATION;
typedef struct { uint16_t maxPointBrightness; int32_t maxPointAmbientLightLevel;
                 uint16_t minPointBrightness; int32_t minPointAmbientLightLevel;
                 uint16_t inflectionPointBrightness; uint16_t inflectionPointAmbientLight; } EMC_AUTOECOVIEW_SETTINGS;
typedef struct { uint16_t brightPointBrightness, brightPointAmbientLight, darkPointBrightness, darkPointAmbientLight; } EMC_AUTOECOVIEW_SETTINGS_V2;
typedef struct { double red, green, blue; } EMC_FACTORY_PANEL_LUMINANCE;
typedef struct { uint32_t colorTemp, red, green, blue; } EMC_GAIN_DEFINITION;
typedef struct { int32_t layout, position, size; uint32_t usbWindow, soundWindow; } EMC_SPLIT_DISPLAY_SETTINGS;
#define EMC_GAIN_DEFINITION_COUNT 25
#define EMC_SPLIT_PORTS 4

/* display list entry of minfo2 */
typedef struct { int32_t x, y, width, height, rotation; EM_BOOL primary; uint32_t productCode, displayId;
                 char manufacturer[8]; char product[32]; char serial[32]; } MI_SCREEN;

/* features a monitor may lack (config key "lacks") */
enum { F_INPUTPORT, F_SIGNALMODE, F_SPLITMODE, F_SPLITSETTINGS, F_SPLITUSB, F_WHOLEWINDOW, F_ACTIVEWINDOW,
       F_FINECONTRAST, F_BRIGHTNESS, F_CONTRAST, F_COLORTEMP, F_GAMMA, F_GAIN, F_GAINDEF, F_AUTOECOVIEW,
       F_AEVSETTINGS, F_AEVSETTINGS2, F_OPTIMIZER, F_SENSE, F_AUDIO, F_POWER, F_POWERSAVE, F_COMPAT, F_USBPD,
       F_KEYLOCK, F_PANELLUM, F_BRIGHTTABLE, F_COUNT };
extern const char* const feature_names[F_COUNT];

typedef struct {
    char serial[32], product[32], manufacturer[8];
    uint32_t product_code, display_id, lacks;
    int32_t x, y, width, height, rotation; EM_BOOL primary;
    int32_t ports[EMC_IP_COUNT]; uint32_t port_count; int32_t port;
    int32_t split_mode; uint32_t split_layouts[EMC_SPLIT_DISPLAY_MODE_COUNT];
    EMC_SPLIT_DISPLAY_SETTINGS split_settings[EMC_SPLIT_DISPLAY_MODE_COUNT];
    int32_t split_ports[EMC_SPLIT_DISPLAY_MODE_COUNT][EMC_SPLIT_PORTS]; uint32_t split_port_count[EMC_SPLIT_DISPLAY_MODE_COUNT];
    EM_BOOL whole_window; int32_t active_window;
    int32_t modes[32]; uint32_t mode_count; int32_t mode;
    uint32_t brightness, brightness_max;
    uint32_t contrast, contrast_min, contrast_max, contrast_step;
    uint32_t color_temp;
    double gammas[8]; uint32_t gamma_count; double gamma;
    uint32_t gain[3]; int32_t gain_min, gain_max;
    EM_BOOL auto_ecoview, optimizer, sense, power, power_save, compat;
    EMC_AUTOECOVIEW_SETTINGS aev; EMC_AUTOECOVIEW_SETTINGS_V2 aev2;
    uint64_t volume; int32_t usb_pd, key_lock, curve;
    EMC_FACTORY_PANEL_LUMINANCE luminance;
} MONITOR;

#define MAX_MONITORS 8
extern MONITOR monitors[MAX_MONITORS];
extern uint32_t monitor_count;
extern pthread_mutex_t monitors_lock;

/* (Re)reads EMC64_MONITORS when its value changed since the last read. Call with monitors_lock held. */
void monitors_load(void);
/* Sets the colour values of m back to those of its configuration line. */
void monitor_reset_color(MONITOR* m);
#endif
