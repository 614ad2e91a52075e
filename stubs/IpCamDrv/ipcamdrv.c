/*
 * Stands in for IpCamDrv.dll, the user-mode library of the virtual camera driver that publishes
 * one software webcam per IP camera (013's SwdCameraDriver and SwdCameraDevice call it).
 * Each opened device keeps its state and properties in memory and answers IPDRV_WaitForEvent
 * (Timeout when nothing came) until it is closed (then Aborted).
 * When IPDRV_DIR names a folder, each device has a folder there named by its instance id:
 *   requests    lines from the webcam's clients, read in order and returned as events:
 *               "start W H", "stop", "pan V", "tilt V", "zoom AUTOZOOM V",
 *               "xu GUID PROPERTY get|set ID [HEX]"
 *   xu_replies  "ID STATUS HEX" per reply sent
 *   state       "AUTOZOOM PAN TILT ZOOM" and the device name on a second line
 *   frames      the count of frames pushed and the last one's "WxH"; frame: its bytes
 * Strings arrive as UTF-16 (CharSet.Unicode).
 */
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>

enum { Success = 0, Error = 1, Timeout = 2, Aborted = 3, InvalidParameter = 4 };
enum { EvState = 1, EvPan = 2, EvTilt = 3, EvZoom = 4, EvXu = 6 };
enum { PanCfg = 1, TiltCfg = 2, ZoomCfg = 3 };
#define XU_SIZE 1024

typedef struct { uint32_t type; int32_t state; uint32_t width, height; } StateEvent;
typedef struct { uint32_t type; int32_t value; } PanTiltEvent;
typedef struct { uint32_t type; uint32_t auto_zoom; int32_t zoom; } ZoomEvent;
typedef struct {
    uint32_t type; uint8_t guid[16]; uint32_t property; int32_t operation;
    uint64_t id; uint32_t len; uint8_t data[XU_SIZE];
} XuEvent;
typedef struct { uint8_t auto_zoom; int32_t pan, tilt, zoom; } CameraState;
typedef struct { uint32_t type; int32_t pan, tilt, zoom; uint32_t auto_zoom; } Property;
typedef struct { uint64_t id; int32_t status; uint32_t len; uint8_t data[XU_SIZE]; } XuReply;
typedef struct { uint32_t sequence, width, height, size; } Frame;

typedef struct {
    pthread_mutex_t lock;
    pthread_cond_t closed_cond;
    int closed;
    char path[600], name[256], dir[1024];
    long request_offset;
    CameraState state;
    unsigned long frames;
} Device;

static void to_utf8(const uint16_t *s, char *out, size_t size)
{
    size_t n = 0;
    for (; s && *s && n + 4 < size; s++) {
        if (*s < 0x80) {
            out[n++] = (char)*s;
        } else if (*s < 0x800) {
            out[n++] = (char)(0xC0 | (*s >> 6));
            out[n++] = (char)(0x80 | (*s & 0x3F));
        } else {
            out[n++] = (char)(0xE0 | (*s >> 12));
            out[n++] = (char)(0x80 | ((*s >> 6) & 0x3F));
            out[n++] = (char)(0x80 | (*s & 0x3F));
        }
    }
    out[n] = 0;
}

/* Replaces the device's file whole, so a reader never sees half of it. */
static void write_file(Device *dev, const char *name, const void *data, size_t len)
{
    char path[1100], tmp[1110];
    if (!dev->dir[0])
        return;
    snprintf(path, sizeof path, "%s/%s", dev->dir, name);
    snprintf(tmp, sizeof tmp, "%s.tmp", path);
    FILE *f = fopen(tmp, "wb");
    if (!f)
        return;
    fwrite(data, 1, len, f);
    fclose(f);
    rename(tmp, path);
}

static void write_state(Device *dev)
{
    char text[400];
    int n = snprintf(text, sizeof text, "%d %d %d %d\n%s\n", dev->state.auto_zoom,
                     dev->state.pan, dev->state.tilt, dev->state.zoom, dev->name);
    write_file(dev, "state", text, (size_t)n);
}

int IPDRV_Install(void)
{
    return Success;
}

int IPDRV_Open(const uint16_t *enumerator, const uint16_t *instance_id, const uint16_t *hardware_id,
               const uint16_t *name, Device **cam_dev)
{
    char en[256], id[256];
    const char *root = getenv("IPDRV_DIR");
    (void)hardware_id;
    if (!cam_dev || !instance_id || !instance_id[0])
        return InvalidParameter;
    Device *dev = calloc(1, sizeof *dev);
    pthread_mutex_init(&dev->lock, NULL);
    pthread_cond_init(&dev->closed_cond, NULL);
    to_utf8(enumerator, en, sizeof en);
    to_utf8(instance_id, id, sizeof id);
    to_utf8(name, dev->name, sizeof dev->name);
    snprintf(dev->path, sizeof dev->path, "\\\\?\\SWD#%s#%s", en, id);
    if (root && root[0]) {
        snprintf(dev->dir, sizeof dev->dir, "%s/%s", root, id);
        if (mkdir(dev->dir, 0755) != 0 && errno != EEXIST) {
            free(dev);
            return Error;
        }
        char requests[1100];
        snprintf(requests, sizeof requests, "%s/requests", dev->dir);
        remove(requests);
    }
    *cam_dev = dev;
    return Success;
}

int IPDRV_GetDevicePath(Device *dev, uint16_t *path, uint32_t length)
{
    size_t n = strlen(dev->path);
    if (n + 1 > length)
        return InvalidParameter;
    for (size_t i = 0; i <= n; i++)
        path[i] = (uint8_t)dev->path[i];
    return Success;
}

int IPDRV_Close(Device *dev)
{
    pthread_mutex_lock(&dev->lock);
    dev->closed = 1;
    pthread_cond_broadcast(&dev->closed_cond);
    pthread_mutex_unlock(&dev->lock);
    return Success;
}

/* Runs one call's change under the device's lock; a closed device refuses it. */
#define DEVICE_CALL(dev, body)                         \
    int status = Success;                              \
    pthread_mutex_lock(&(dev)->lock);                  \
    if ((dev)->closed)                                 \
        status = Aborted;                              \
    else {                                             \
        body                                           \
    }                                                  \
    pthread_mutex_unlock(&(dev)->lock);                \
    return status;

int IPDRV_SetState(Device *dev, const CameraState *state)
{
    DEVICE_CALL(dev, dev->state = *state; write_state(dev);)
}

int IPDRV_SetProperty(Device *dev, const Property *property)
{
    DEVICE_CALL(dev,
        switch (property->type) {
        case PanCfg: dev->state.pan = property->pan; break;
        case TiltCfg: dev->state.tilt = property->tilt; break;
        case ZoomCfg:
            dev->state.zoom = property->zoom;
            dev->state.auto_zoom = property->auto_zoom != 0;
            break;
        default: status = InvalidParameter;
        }
        if (status == Success)
            write_state(dev);)
}

int IPDRV_SetDeviceName(Device *dev, const uint16_t *name)
{
    DEVICE_CALL(dev, to_utf8(name, dev->name, sizeof dev->name); write_state(dev);)
}

int IPDRV_SendXuReply(Device *dev, const XuReply *reply)
{
    char path[1100];
    FILE *f;
    snprintf(path, sizeof path, "%s/xu_replies", dev->dir);
    DEVICE_CALL(dev,
        if (reply->len > XU_SIZE)
            status = InvalidParameter;
        else if (dev->dir[0] && (f = fopen(path, "a"))) {
            fprintf(f, "%llu %d ", (unsigned long long)reply->id, reply->status);
            for (uint32_t i = 0; i < reply->len; i++)
                fprintf(f, "%02X", reply->data[i]);
            fputc('\n', f);
            fclose(f);
        })
}

static int parse_guid(const char *text, uint8_t *guid)
{
    uint32_t d1;
    unsigned d2, d3, b[8];
    if (sscanf(text, "%8x-%4x-%4x-%2x%2x-%2x%2x%2x%2x%2x%2x", &d1, &d2, &d3, &b[0], &b[1], &b[2],
               &b[3], &b[4], &b[5], &b[6], &b[7]) != 11)
        return 0;
    uint16_t w2 = (uint16_t)d2, w3 = (uint16_t)d3;
    memcpy(guid, &d1, 4);
    memcpy(guid + 4, &w2, 2);
    memcpy(guid + 6, &w3, 2);
    for (int i = 0; i < 8; i++)
        guid[8 + i] = (uint8_t)b[i];
    return 1;
}

/* Turns one request line into its event; 0 when the line is not understood. */
static int parse_request(Device *dev, const char *line, void *event)
{
    char op[16] = "", guid[64], hex[2 * XU_SIZE + 1] = "";
    int a, b;
    unsigned long long id;
    StateEvent *st = event;
    PanTiltEvent *pt = event;
    ZoomEvent *zm = event;
    XuEvent *xu = event;

    sscanf(line, "%15s", op);
    if (!strcmp(op, "start") && sscanf(line, "%*s %d %d", &a, &b) == 2) {
        *st = (StateEvent){ EvState, 1, (uint32_t)a, (uint32_t)b };
    } else if (!strcmp(op, "stop")) {
        *st = (StateEvent){ EvState, 0, 0, 0 };
    } else if (!strcmp(op, "pan") && sscanf(line, "%*s %d", &a) == 1) {
        *pt = (PanTiltEvent){ EvPan, dev->state.pan = a };
    } else if (!strcmp(op, "tilt") && sscanf(line, "%*s %d", &a) == 1) {
        *pt = (PanTiltEvent){ EvTilt, dev->state.tilt = a };
    } else if (!strcmp(op, "zoom") && sscanf(line, "%*s %d %d", &a, &b) == 2) {
        dev->state.auto_zoom = a != 0;
        *zm = (ZoomEvent){ EvZoom, (uint32_t)a, dev->state.zoom = b };
    } else if (!strcmp(op, "xu") && sscanf(line, "%*s %63s %d %15s %llu %2048s", guid, &a, op, &id, hex) >= 4) {
        memset(xu, 0, sizeof *xu);
        xu->type = EvXu;
        xu->property = (uint32_t)a;
        xu->operation = !strcmp(op, "set");
        xu->id = id;
        for (xu->len = 0; sscanf(hex + 2 * xu->len, "%2hhx", &xu->data[xu->len]) == 1; xu->len++)
            ;
        return parse_guid(guid, xu->guid);
    } else {
        return 0;
    }
    if (*op == 'p' || *op == 't' || *op == 'z')
        write_state(dev);
    return 1;
}

/* Reads the next whole line of the device's requests file, if one has been added. */
static int next_request(Device *dev, char *line, size_t size)
{
    char path[1100];
    snprintf(path, sizeof path, "%s/requests", dev->dir);
    FILE *f = dev->dir[0] ? fopen(path, "r") : NULL;
    int got = 0;
    if (!f)
        return 0;
    if (fseek(f, dev->request_offset, SEEK_SET) == 0 && fgets(line, (int)size, f)
        && strchr(line, '\n')) {
        dev->request_offset += (long)strlen(line);
        got = 1;
    }
    fclose(f);
    return got;
}

int IPDRV_WaitForEvent(Device *dev, void *event)
{
    char line[2 * XU_SIZE + 128];
    struct timespec until;
    int status = Timeout;

    pthread_mutex_lock(&dev->lock);
    for (int i = 0; i < 25 && status == Timeout; i++) {
        if (dev->closed)
            status = Aborted;
        else if (next_request(dev, line, sizeof line))
            status = parse_request(dev, line, event) ? Success : Timeout;
        else {
            clock_gettime(CLOCK_REALTIME, &until);
            until.tv_nsec += 20 * 1000000L;
            if (until.tv_nsec >= 1000000000L) {
                until.tv_sec++;
                until.tv_nsec -= 1000000000L;
            }
            pthread_cond_timedwait(&dev->closed_cond, &dev->lock, &until);
        }
    }
    pthread_mutex_unlock(&dev->lock);
    return status;
}

int IPDRV_PushFrame(Device *dev, const Frame *frame)
{
    char text[64];
    if (dev->closed)
        return Aborted;
    if (frame->size == 0 || frame->width == 0 || frame->height == 0)
        return InvalidParameter;
    dev->frames++;
    write_file(dev, "frame", frame + 1, frame->size);
    int n = snprintf(text, sizeof text, "%lu %ux%u\n", dev->frames, frame->width, frame->height);
    write_file(dev, "frames", text, (size_t)n);
    return Success;
}
