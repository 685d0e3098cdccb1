/*
 * Stand-in for the IAM device SDK "ncihl-sdk" (the NCI_* entry points declared in
 * PrivaVex/MiteVio/IAM_API.cs). It replaces the vendor library and its device with a
 * plain simulated device: Open reports the device connected, Show(default) takes an exposure,
 * writes it as a TIFF into image_path (a folder ending in a separator, as the callers give it: the
 * file is named <image id>.tif) and reports it as an image event, then reports the GUI hidden;
 * Discard releases an image id, Close ends the session, and every failure keeps its text for
 * NCI_GetLastErrorS.
 *
 * Exposures per Show: one, or the number in the environment variable NCIHL_TEMPLATE_IMAGES
 * (a template of several exposures, reported as one series with image_index 1..count).
 *
 * Build: gcc -shared -fPIC -o libncihl-sdk.so ncihl-sdk.c
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

enum { ok = 0, bad_parameter = -1, bad_call = -2, bad_internal = -3, bad_access = -4, timeout = -5 };
enum { ev_gui = 1, ev_device = 2, ev_image = 3 };
enum { gui_hidden = 1, gui_visible = 3 };
enum { device_connected = 2 };
enum { image_intraoral = 3 };

#pragma pack(push, 1)
typedef struct
{
    int32_t api_version;
    int32_t reserved1[1];
    int32_t struct_size;
    int32_t reserved2[5];
    int32_t mode, brand, image_format, volume_format, disable_3d, disable_multilayer_pan;
    uint64_t parent_hwnd;
    char lang[3], region[3];
    char image_path[512], guard1[32];
    char volume_path[512], guard2[32];
    char application_id[32], guard3[32];
    char workstation_id[32], guard4[32];
    char user_id[32], guard5[32];
    char patient_id[64], guard6[32];
    char patient_name[256], guard7[32];
    char binary_path[512], guard8[32];
} nci_configuration;

typedef struct
{
    int32_t trigger_event, gui_state, device_state, image_state;
    char image_filename[512];
    char image_id[32];
    int32_t image_index, image_count;
    char patient_id[64];
} nci_event_data;
#pragma pack(pop)

#define MAX_EVENTS 64
#define MAX_IMAGES 64

static int opened;
static nci_configuration config;
static nci_event_data events[MAX_EVENTS];
static int event_head, event_count;
static char pending[MAX_IMAGES][32];
static int image_counter;
static char last_error[256] = "";

static int fail(int status, const char *text)
{
    snprintf(last_error, sizeof last_error, "%s", text);
    return status;
}

static void push(const nci_event_data *ev)
{
    if (event_count == MAX_EVENTS)
        return;
    events[(event_head + event_count) % MAX_EVENTS] = *ev;
    event_count++;
}

static void push_state(int trigger, int gui)
{
    nci_event_data ev;
    memset(&ev, 0, sizeof ev);
    ev.trigger_event = trigger;
    ev.gui_state = gui;
    ev.device_state = device_connected;
    snprintf(ev.patient_id, sizeof ev.patient_id, "%s", config.patient_id);
    push(&ev);
}

static int check_config(const nci_configuration *cfg)
{
    if (cfg == NULL || cfg->api_version != 2 || cfg->struct_size != (int32_t)sizeof(nci_configuration))
        return fail(bad_parameter, "bad configuration: api_version or struct_size");
    return ok;
}

static void put16(FILE *f, unsigned v) { fputc(v & 0xff, f); fputc(v >> 8, f); }
static void put32(FILE *f, unsigned v) { put16(f, v & 0xffff); put16(f, v >> 16); }
static void entry(FILE *f, unsigned tag, unsigned type, unsigned count, unsigned value)
{
    put16(f, tag); put16(f, type); put32(f, count);
    if (type == 3 && count == 1) { put16(f, value); put16(f, 0); }
    else put32(f, value);
}

/* One exposure: a 16-bit grey little-endian TIFF (12 bits used), the device XML in
 * ImageDescription, and the modality as the last text line of the file. */
static int write_tiff(const char *path, int exposure)
{
    enum { W = 32, H = 24 };
    char xml[512];
    int len = snprintf(xml, sizeof xml,
        "<r><device manufacturer=\"ncihl-sdk stand-in\" TYPE=\"IO sensor\" name=\"sim\" SN=\"0001\"/>"
        "<pixeldata type=\"uint16\"><pixel_size_mm x=\"0.019\" y=\"0.019\"/></pixeldata>"
        "<exam patient_id=\"%s\"><xray kv=\"70\" ma=\"7\" msec=\"160\" dap=\"1.5\"/></exam></r>",
        config.patient_id) + 1;
    unsigned pixels = 8, desc = pixels + W * H * 2, ifd = desc + ((len + 1) & ~1u);
    FILE *f = fopen(path, "wb");
    if (f == NULL)
        return fail(bad_access, "cannot write image into image_path");
    fputs("II", f); put16(f, 42); put32(f, ifd);
    for (int y = 0; y < H; y++)
        for (int x = 0; x < W; x++)
            put16(f, (unsigned)((x * 4095 / (W - 1) + y * 16 + exposure * 100) % 4096));
    fwrite(xml, 1, len, f);
    if (len & 1)
        fputc(0, f);
    put16(f, 10);
    entry(f, 256, 3, 1, W);            /* ImageWidth */
    entry(f, 257, 3, 1, H);            /* ImageLength */
    entry(f, 258, 3, 1, 16);           /* BitsPerSample */
    entry(f, 259, 3, 1, 1);            /* Compression: none */
    entry(f, 262, 3, 1, 1);            /* Photometric: BlackIsZero */
    entry(f, 270, 2, len, desc);       /* ImageDescription */
    entry(f, 273, 4, 1, pixels);       /* StripOffsets */
    entry(f, 277, 3, 1, 1);            /* SamplesPerPixel */
    entry(f, 278, 3, 1, H);            /* RowsPerStrip */
    entry(f, 279, 4, 1, W * H * 2);    /* StripByteCounts */
    put32(f, 0);
    fputs("\nintraoral", f);
    fclose(f);
    return ok;
}

static int acquire(void)
{
    const char *env = getenv("NCIHL_TEMPLATE_IMAGES");
    int count = env != NULL && atoi(env) > 0 ? atoi(env) : 1;
    for (int i = 1; i <= count; i++)
    {
        nci_event_data ev;
        memset(&ev, 0, sizeof ev);
        image_counter++;
        snprintf(ev.image_id, sizeof ev.image_id, "img%04d", image_counter);
        snprintf(ev.image_filename, sizeof ev.image_filename, "%s%s.tif", config.image_path, ev.image_id);
        if (write_tiff(ev.image_filename, image_counter) < 0)
            return bad_access;
        ev.trigger_event = ev_image;
        ev.device_state = device_connected;
        ev.gui_state = gui_visible;
        ev.image_state = image_intraoral;
        ev.image_index = i;
        ev.image_count = count;
        snprintf(ev.patient_id, sizeof ev.patient_id, "%s", config.patient_id);
        for (int k = 0; k < MAX_IMAGES; k++)
            if (pending[k][0] == 0) { snprintf(pending[k], 32, "%s", ev.image_id); break; }
        push(&ev);
    }
    return ok;
}

int NCI_OpenS(nci_configuration *cfg)
{
    if (check_config(cfg) < 0)
        return bad_parameter;
    if (opened)
        return fail(bad_call, "sdk already opened");
    config = *cfg;
    opened = 1;
    event_head = event_count = 0;
    push_state(ev_device, 0);
    return ok;
}

int NCI_SetS(nci_configuration *cfg)
{
    if (!opened)
        return fail(bad_call, "sdk not opened");
    if (check_config(cfg) < 0)
        return bad_parameter;
    config = *cfg;
    return ok;
}

int NCI_CloseS(int arg)
{
    if (!opened)
        return fail(bad_call, "sdk not opened");
    opened = 0;
    event_head = event_count = 0;
    memset(pending, 0, sizeof pending);
    return ok;
}

/* 0 default: acquisition GUI (takes the exposures), 1 disabled, 2 settings. */
int NCI_ShowS(int arg)
{
    if (!opened)
        return fail(bad_call, "sdk not opened");
    if (arg < 0 || arg > 2)
        return fail(bad_parameter, "bad show argument");
    if (arg == 0 && acquire() < 0)
        return bad_access;
    push_state(ev_gui, gui_hidden);
    return ok;
}

int NCI_GetEventS(nci_event_data *data, int wait_time_ms)
{
    if (!opened)
        return fail(bad_call, "sdk not opened");
    if (data == NULL)
        return fail(bad_parameter, "null event data");
    if (event_count == 0)
    {
        usleep(wait_time_ms > 0 ? wait_time_ms * 1000 : 0);
        return timeout;
    }
    *data = events[event_head];
    event_head = (event_head + 1) % MAX_EVENTS;
    event_count--;
    return ok;
}

int NCI_DiscardS(const char *image_id)
{
    if (!opened)
        return fail(bad_call, "sdk not opened");
    for (int k = 0; image_id != NULL && image_id[0] != 0 && k < MAX_IMAGES; k++)
        if (strcmp(pending[k], image_id) == 0)
        {
            pending[k][0] = 0;
            return ok;
        }
    return fail(bad_parameter, "unknown image id");
}

int NCI_GetLastErrorS(const char **text)
{
    if (text == NULL)
        return bad_parameter;
    *text = last_error;
    return ok;
}
