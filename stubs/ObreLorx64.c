/*
 * Stand-in for the native panorama engine ObreLorx64.dll, built as a shared object of that name.
 * It exports every DPS_* function that DMStitcher looks up, with the parameter lists of its
 * delegates and its structs packed to 1 byte. It is a plain stitcher written from those calls:
 * frames are laid on one row at the horizontal shift that matches best, barcodes are read with
 * zbar, files are read and written with stb_image, settings go to and from JSON with cJSON.
 * The licence calls stand in for the licence check and its server: they always refuse.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stddef.h>
#include <sys/stat.h>
#include <cjson/cJSON.h>
#include <stb/stb_image.h>
#include <stb/stb_image_write.h>
#include <zbar.h>

#define DPS_SUCCESS 0
#define DPSERR_NULL_POINTER -10002
#define DPSERR_LICENSE_INVALID -10003
#define DPSERR_FILE_NOT_FOUND -10005
#define DPSERR_BPP_NOT_SUPPORTED -10007
#define DPSERR_IMAGE_READ_FAILED -10012
#define DPSERR_JSON_PARSE_FAILED -10030
#define DPSERR_JSON_TYPE_INVALID -10031
#define DPSERR_JSON_KEY_INVALID -10032
#define DPSERR_PARAMETER_VALUE_INVALID -10038
#define DPSERR_PANORAMA_ALREADY_STARTED -20006
#define DPSERR_PANORAMA_NOT_STARTED -20007
#define DPSERR_PANORAMA_NOT_STOP -20008
#define DPSERR_PANORAMA_STARTED_BY_FILE -20009
#define DPSERR_PANORAMA_STARTED_BY_BUFFER -20010
#define DPSERR_STITCHED_IMAGE_NOT_EXISTS -20013
#define DPSERR_FILE_NOT_AVAILABLE -20014
#define DPSERR_STITCH_ALREADY_INTERRUPTTED -20015
#define DPSERR_OVERLAP_REGION_INVALID -20030

/* EnumImagePixelFormat */
#define IPF_GRAYSCALED 2
#define IPF_RGB_888 6
#define IPF_ARGB_8888 7

/* Least mean grey difference, out of 255, at which two frames still overlap. */
#define MAX_MATCH_DIFFERENCE 10.0

#pragma pack(push, 1)
typedef struct
{
    int barcodeFormatIds;
    int barcodeFormatIds_2;
    int functionalMode;
    float previewImgScaleRatio;
    float resultImgScaleRatio;
    int stitchingAccuracyLevel;
    int ifExistDuplicateCode;
    int maxThreadNumber;
    int frameBufferSize;
    int maxMemorySize;
    int inputSourceMode;
    int scanPathMode;
    int previousFrameOverlapRegion[8];
    int nextFrameOverlapRegion[8];
    int isVistaImgValid;
    int ifAllowImgSegmentation;
    int previewImgCoverage;
    char reserved[52];
} RuntimeSettings;

typedef struct
{
    float overlapAreaRate;
    int stitchRate;
    int totalDecodeFrameCount;
    char reserved[64];
} RunningState;

typedef struct
{
    int barcodeFormat;
    char *barcodeFormatString;
    int barcodeFormat_2;
    char *barcodeFormatString_2;
    char *barcodeText;
    char *barcodeBytes;
    int barcodeBytesLength;
    int confidence;
    int x1, y1, x2, y2, x3, y3, x4, y4;
    char reserved[64];
} BarcodeInfo;

typedef struct
{
    int Xposition;
    int Yposition;
    char *blockImgSavePath;
} PositionInfo;

typedef struct
{
    int iWidth;
    int iHeight;
    int iBitCount;
    int iClrUsed;
    void *pPalette;
    int iImageSize;
    unsigned char *pImageData;
} BitmapInfo;

typedef struct
{
    int barcodeNumber;
    BarcodeInfo **barcodes;
    int imageNumber;
    BitmapInfo **resultImgs;
    PositionInfo **positionInfoOfImgs;
    int leftBorder;
    int rightBorder;
    int upperBorder;
    int lowerBorder;
    int stitchedImgsNum;
    int indexOfFirstFrameInResultImg;
    int indexOfLastFrameInResultImg;
    char reserved[64];
} PanoramaResult;

typedef struct
{
    int resultCount;
    PanoramaResult **PanoramaResults;
} PanoramaResultArray;
#pragma pack(pop)

typedef void (*ResultCallback)(PanoramaResultArray **results, void *user);
typedef void (*ErrorCallback)(int errorCode, void *user);

/* One placed frame: B,G,R rows padded to 4 bytes, and its grey values for matching. */
typedef struct
{
    int x;
    int index;
    unsigned char *bgr;
    unsigned char *grey;
} Frame;

/* A run of overlapping frames: one result. Its barcodes are kept as BarcodeInfo. */
typedef struct
{
    Frame *frames;
    int frameCount;
    BarcodeInfo *codes;
    int codeCount;
} Run;

typedef struct
{
    RuntimeSettings settings;
    ResultCallback resultCallback;
    void *resultUser;
    ErrorCallback errorCallback;
    void *errorUser;
    char blockPath[4096];
    int session;
    int started;
    int byBuffer;
    int width;
    int height;
    int stride;
    int bytesPerPixel;
    int interrupted;
    int appended;
    int placed;
    float overlapRate;
    Run *runs;
    int runCount;
} Instance;

/* Each session gets its own number, so saved blocks of different sessions keep apart. */
static int s_sessionCount = 0;

static char *copy_string(const char *text)
{
    size_t length = strlen(text) + 1;
    char *copy = malloc(length);

    memcpy(copy, text, length);
    return copy;
}

static int row_size(int width)
{
    return (width * 3 + 3) & ~3;
}

/* ------------------------------------------------------------------ instance and licence */

static void set_defaults(RuntimeSettings *s)
{
    static const int region[8] = { 20, 20, 80, 80, 0, 0, 0, 0 };

    memset(s, 0, sizeof(*s));
    s->previewImgScaleRatio = 0.125f;
    s->resultImgScaleRatio = 1.0f;
    s->stitchingAccuracyLevel = 1;
    s->ifExistDuplicateCode = 1;
    s->maxThreadNumber = 1;
    s->frameBufferSize = 10;
    s->maxMemorySize = 1024;
    memcpy(s->previousFrameOverlapRegion, region, sizeof(region));
    memcpy(s->nextFrameOverlapRegion, region, sizeof(region));
    s->ifAllowImgSegmentation = 1;
    s->previewImgCoverage = 1;
}

static void free_code_strings(BarcodeInfo *code)
{
    free(code->barcodeFormatString);
    free(code->barcodeFormatString_2);
    free(code->barcodeText);
    free(code->barcodeBytes);
}

static void clear_runs(Instance *inst)
{
    for (int r = 0; r < inst->runCount; r++)
    {
        Run *run = &inst->runs[r];
        for (int f = 0; f < run->frameCount; f++)
        {
            free(run->frames[f].bgr);
            free(run->frames[f].grey);
        }
        for (int c = 0; c < run->codeCount; c++)
        {
            free_code_strings(&run->codes[c]);
        }
        free(run->frames);
        free(run->codes);
    }
    free(inst->runs);
    inst->runs = NULL;
    inst->runCount = 0;
}

void *DPS_CreateInstance(void)
{
    Instance *inst = calloc(1, sizeof(Instance));

    set_defaults(&inst->settings);
    return inst;
}

void DPS_DestroyInstance(Instance *inst)
{
    if (inst != NULL)
    {
        clear_runs(inst);
        free(inst);
    }
}

int DPS_InitLicense(Instance *inst, const char *key)
{
    return DPSERR_LICENSE_INVALID;
}

int DPS_InitLicenseFromServer(Instance *inst, const char *server, const char *key)
{
    return DPSERR_LICENSE_INVALID;
}

int DPS_InitLicenseFromLicenseContent(Instance *inst, const char *key, const char *content)
{
    return DPSERR_LICENSE_INVALID;
}

int DPS_OutputLicenseToStringPtr(Instance *inst, char **license)
{
    if (license != NULL)
    {
        *license = NULL;
    }
    return DPSERR_LICENSE_INVALID;
}

int DPS_FreeLicenseString(char **license)
{
    if (license != NULL)
    {
        free(*license);
        *license = NULL;
    }
    return DPS_SUCCESS;
}

int DPS_SetResultCallback(Instance *inst, ResultCallback callback, void *user)
{
    if (inst == NULL)
    {
        return DPSERR_NULL_POINTER;
    }
    inst->resultCallback = callback;
    inst->resultUser = user;
    return DPS_SUCCESS;
}

int DPS_SetErrorCodeCallback(Instance *inst, ErrorCallback callback, void *user)
{
    if (inst == NULL)
    {
        return DPSERR_NULL_POINTER;
    }
    inst->errorCallback = callback;
    inst->errorUser = user;
    return DPS_SUCCESS;
}

/* ------------------------------------------------------------------ settings */

enum { FIELD_INT, FIELD_FLOAT, FIELD_REGION };

static const struct
{
    const char *name;
    size_t offset;
    int kind;
} s_fields[] =
{
    { "barcodeFormatIds", offsetof(RuntimeSettings, barcodeFormatIds), FIELD_INT },
    { "barcodeFormatIds_2", offsetof(RuntimeSettings, barcodeFormatIds_2), FIELD_INT },
    { "functionalMode", offsetof(RuntimeSettings, functionalMode), FIELD_INT },
    { "previewImgScaleRatio", offsetof(RuntimeSettings, previewImgScaleRatio), FIELD_FLOAT },
    { "resultImgScaleRatio", offsetof(RuntimeSettings, resultImgScaleRatio), FIELD_FLOAT },
    { "stitchingAccuracyLevel", offsetof(RuntimeSettings, stitchingAccuracyLevel), FIELD_INT },
    { "ifExistDuplicateCode", offsetof(RuntimeSettings, ifExistDuplicateCode), FIELD_INT },
    { "maxThreadNumber", offsetof(RuntimeSettings, maxThreadNumber), FIELD_INT },
    { "frameBufferSize", offsetof(RuntimeSettings, frameBufferSize), FIELD_INT },
    { "maxMemorySize", offsetof(RuntimeSettings, maxMemorySize), FIELD_INT },
    { "inputSourceMode", offsetof(RuntimeSettings, inputSourceMode), FIELD_INT },
    { "scanPathMode", offsetof(RuntimeSettings, scanPathMode), FIELD_INT },
    { "previousFrameOverlapRegion", offsetof(RuntimeSettings, previousFrameOverlapRegion), FIELD_REGION },
    { "nextFrameOverlapRegion", offsetof(RuntimeSettings, nextFrameOverlapRegion), FIELD_REGION },
    { "isVistaImgValid", offsetof(RuntimeSettings, isVistaImgValid), FIELD_INT },
    { "ifAllowImgSegmentation", offsetof(RuntimeSettings, ifAllowImgSegmentation), FIELD_INT },
    { "previewImgCoverage", offsetof(RuntimeSettings, previewImgCoverage), FIELD_INT },
};

#define FIELD_COUNT ((int)(sizeof(s_fields) / sizeof(s_fields[0])))

/* Writes a NUL-terminated message within the caller's buffer and hands the code back. */
static int report(char *message, int length, int code, const char *text, const char *name)
{
    if (message != NULL && length > 0)
    {
        snprintf(message, (size_t)length, text, name);
    }
    return code;
}

static int check_settings(const RuntimeSettings *s, char *message, int length)
{
    const char *text = "%s must be within (0,1].";

    if (!(s->previewImgScaleRatio > 0 && s->previewImgScaleRatio <= 1))
    {
        return report(message, length, DPSERR_PARAMETER_VALUE_INVALID, text, "previewImgScaleRatio");
    }
    if (!(s->resultImgScaleRatio > 0 && s->resultImgScaleRatio <= 1))
    {
        return report(message, length, DPSERR_PARAMETER_VALUE_INVALID, text, "resultImgScaleRatio");
    }
    for (int i = 0; i < 2; i++)
    {
        const int *r = i == 0 ? s->previousFrameOverlapRegion : s->nextFrameOverlapRegion;
        for (int k = 0; k < 4; k++)
        {
            if (r[k] < 0 || r[k] > 100)
            {
                r = NULL;
                break;
            }
        }
        if (r == NULL || r[0] >= r[2] || r[1] >= r[3])
        {
            return report(message, length, DPSERR_OVERLAP_REGION_INVALID,
                "%s must hold left, top, right, bottom within 0..100, left < right and top < bottom.",
                i == 0 ? "previousFrameOverlapRegion" : "nextFrameOverlapRegion");
        }
    }
    return report(message, length, DPS_SUCCESS, "%s", "Successful.");
}

int DPS_GetRuntimeSettings(Instance *inst, RuntimeSettings *settings)
{
    if (inst == NULL || settings == NULL)
    {
        return DPSERR_NULL_POINTER;
    }
    *settings = inst->settings;
    return DPS_SUCCESS;
}

int DPS_UpdateRuntimeSettings(Instance *inst, const RuntimeSettings *settings, char *message, int length)
{
    int code;

    if (inst == NULL || settings == NULL)
    {
        return report(message, length, DPSERR_NULL_POINTER, "%s", "Null pointer.");
    }
    code = check_settings(settings, message, length);
    if (code == DPS_SUCCESS)
    {
        inst->settings = *settings;
    }
    return code;
}

int DPS_OutputSettingsToStringPtr(Instance *inst, char **text)
{
    cJSON *root;

    if (inst == NULL || text == NULL)
    {
        return DPSERR_NULL_POINTER;
    }
    root = cJSON_CreateObject();
    for (int i = 0; i < FIELD_COUNT; i++)
    {
        const char *field = (const char *)&inst->settings + s_fields[i].offset;
        if (s_fields[i].kind == FIELD_INT)
        {
            cJSON_AddNumberToObject(root, s_fields[i].name, *(const int *)field);
        }
        else if (s_fields[i].kind == FIELD_FLOAT)
        {
            cJSON_AddNumberToObject(root, s_fields[i].name, *(const float *)field);
        }
        else
        {
            cJSON_AddItemToObject(root, s_fields[i].name, cJSON_CreateIntArray((const int *)field, 8));
        }
    }
    *text = cJSON_PrintUnformatted(root);
    cJSON_Delete(root);
    return DPS_SUCCESS;
}

int DPS_FreeSettingsString(char **text)
{
    if (text != NULL)
    {
        free(*text);
        *text = NULL;
    }
    return DPS_SUCCESS;
}

int DPS_InitRuntimeSettingsWithString(Instance *inst, const char *json, char *message, int length)
{
    RuntimeSettings settings;
    cJSON *root;
    cJSON *item;
    int code = DPS_SUCCESS;

    if (inst == NULL || json == NULL)
    {
        return report(message, length, DPSERR_NULL_POINTER, "%s", "Null pointer.");
    }
    root = cJSON_Parse(json);
    if (!cJSON_IsObject(root))
    {
        cJSON_Delete(root);
        return report(message, length, DPSERR_JSON_PARSE_FAILED, "%s", "The settings are not a JSON object.");
    }
    set_defaults(&settings);
    cJSON_ArrayForEach(item, root)
    {
        int i = 0;
        char *field;

        while (i < FIELD_COUNT && strcmp(s_fields[i].name, item->string) != 0)
        {
            i++;
        }
        if (i == FIELD_COUNT)
        {
            code = report(message, length, DPSERR_JSON_KEY_INVALID, "Unknown key %s.", item->string);
            break;
        }
        field = (char *)&settings + s_fields[i].offset;
        if (s_fields[i].kind != FIELD_REGION && cJSON_IsNumber(item))
        {
            if (s_fields[i].kind == FIELD_INT)
            {
                *(int *)field = item->valueint;
            }
            else
            {
                *(float *)field = (float)item->valuedouble;
            }
            continue;
        }
        if (s_fields[i].kind == FIELD_REGION && cJSON_IsArray(item) && cJSON_GetArraySize(item) <= 8)
        {
            int values[8] = { 0 };
            int k = 0;
            cJSON *value;
            cJSON_ArrayForEach(value, item)
            {
                if (!cJSON_IsNumber(value))
                {
                    break;
                }
                values[k++] = value->valueint;
            }
            if (value == NULL)
            {
                memcpy(field, values, sizeof(values));
                continue;
            }
        }
        code = report(message, length, DPSERR_JSON_TYPE_INVALID, "The value of %s has the wrong type.", item->string);
        break;
    }
    cJSON_Delete(root);
    if (code == DPS_SUCCESS)
    {
        code = DPS_UpdateRuntimeSettings(inst, &settings, message, length);
    }
    return code;
}

/* ------------------------------------------------------------------ barcodes */

static const struct
{
    zbar_symbol_type_t type;
    int format;
    const char *name;
} s_formats[] =
{
    { ZBAR_QRCODE, 0x04000000, "QR_CODE" },
    { ZBAR_CODE128, 0x00000002, "CODE_128" },
    { ZBAR_CODE39, 0x00000001, "CODE_39" },
    { ZBAR_CODE93, 0x00000004, "CODE_93" },
    { ZBAR_CODABAR, 0x00000008, "CODABAR" },
    { ZBAR_I25, 0x00000010, "ITF" },
    { ZBAR_EAN13, 0x00000020, "EAN_13" },
    { ZBAR_EAN8, 0x00000040, "EAN_8" },
    { ZBAR_UPCA, 0x00000080, "UPC_A" },
    { ZBAR_UPCE, 0x00000100, "UPC_E" },
    { ZBAR_DATABAR, 0x00000800, "GS1_DATABAR_OMNIDIRECTIONAL" },
    { ZBAR_DATABAR_EXP, 0x00008000, "GS1_DATABAR_EXPANDED" },
    { ZBAR_PDF417, 0x02000000, "PDF417" },
};

#define FORMAT_COUNT ((int)(sizeof(s_formats) / sizeof(s_formats[0])))

/* Reads the frame's barcodes of the asked formats into its run, corners in the run's coordinates. */
static void read_barcodes(Instance *inst, Run *run, const Frame *frame)
{
    const RuntimeSettings *s = &inst->settings;
    zbar_image_scanner_t *scanner;
    zbar_image_t *image;
    const zbar_symbol_t *symbol;

    if (s->barcodeFormatIds == 0 && s->barcodeFormatIds_2 == 0)
    {
        return;
    }
    scanner = zbar_image_scanner_create();
    zbar_image_scanner_set_config(scanner, ZBAR_NONE, ZBAR_CFG_ENABLE, 0);
    for (int f = 0; f < FORMAT_COUNT; f++)
    {
        if (s_formats[f].format & s->barcodeFormatIds)
        {
            zbar_image_scanner_set_config(scanner, s_formats[f].type, ZBAR_CFG_ENABLE, 1);
        }
    }
    image = zbar_image_create();
    zbar_image_set_format(image, zbar_fourcc('Y', '8', '0', '0'));
    zbar_image_set_size(image, (unsigned)inst->width, (unsigned)inst->height);
    zbar_image_set_data(image, frame->grey, (unsigned long)inst->width * inst->height, NULL);
    zbar_scan_image(scanner, image);
    for (symbol = zbar_image_first_symbol(image); symbol != NULL; symbol = zbar_symbol_next(symbol))
    {
        int f = 0;
        int length = (int)zbar_symbol_get_data_length(symbol);
        const char *data = zbar_symbol_get_data(symbol);
        int left = 1 << 30, right = -(1 << 30), top = 1 << 30, bottom = -(1 << 30);
        BarcodeInfo *code;

        while (f < FORMAT_COUNT && s_formats[f].type != zbar_symbol_get_type(symbol))
        {
            f++;
        }
        if (f == FORMAT_COUNT || (s_formats[f].format & s->barcodeFormatIds) == 0)
        {
            continue;
        }
        if (s->ifExistDuplicateCode)
        {
            int c = 0;
            while (c < run->codeCount && (run->codes[c].barcodeFormat != s_formats[f].format
                || run->codes[c].barcodeBytesLength != length || memcmp(run->codes[c].barcodeBytes, data, length) != 0))
            {
                c++;
            }
            if (c < run->codeCount)
            {
                continue;
            }
        }
        for (unsigned p = 0; p < zbar_symbol_get_loc_size(symbol); p++)
        {
            int x = zbar_symbol_get_loc_x(symbol, p) + frame->x;
            int y = zbar_symbol_get_loc_y(symbol, p);
            left = x < left ? x : left;
            right = x > right ? x : right;
            top = y < top ? y : top;
            bottom = y > bottom ? y : bottom;
        }
        run->codes = realloc(run->codes, sizeof(BarcodeInfo) * (run->codeCount + 1));
        code = &run->codes[run->codeCount++];
        memset(code, 0, sizeof(*code));
        code->barcodeFormat = s_formats[f].format;
        code->barcodeFormatString = copy_string(s_formats[f].name);
        code->barcodeFormatString_2 = copy_string("");
        code->barcodeText = copy_string(data);
        code->barcodeBytes = malloc(length + 1);
        memcpy(code->barcodeBytes, data, length + 1);
        code->barcodeBytesLength = length;
        code->confidence = zbar_symbol_get_quality(symbol);
        code->x1 = left;
        code->y1 = bottom;
        code->x2 = right;
        code->y2 = bottom;
        code->x3 = right;
        code->y3 = top;
        code->x4 = left;
        code->y4 = top;
    }
    zbar_image_destroy(image);
    zbar_image_scanner_destroy(scanner);
}

/* ------------------------------------------------------------------ results */

static void free_result(PanoramaResult *result)
{
    if (result == NULL)
    {
        return;
    }
    for (int i = 0; i < result->barcodeNumber && result->barcodes != NULL; i++)
    {
        BarcodeInfo *code = result->barcodes[i];
        if (code != NULL)
        {
            free_code_strings(code);
            free(code);
        }
    }
    for (int i = 0; i < result->imageNumber; i++)
    {
        if (result->resultImgs != NULL && result->resultImgs[i] != NULL)
        {
            free(result->resultImgs[i]->pPalette);
            free(result->resultImgs[i]->pImageData);
            free(result->resultImgs[i]);
        }
        if (result->positionInfoOfImgs != NULL && result->positionInfoOfImgs[i] != NULL)
        {
            free(result->positionInfoOfImgs[i]->blockImgSavePath);
            free(result->positionInfoOfImgs[i]);
        }
    }
    free(result->barcodes);
    free(result->resultImgs);
    free(result->positionInfoOfImgs);
    free(result);
}

void DPS_FreePanoramaResults(PanoramaResultArray **results)
{
    if (results == NULL || *results == NULL)
    {
        return;
    }
    for (int i = 0; i < (*results)->resultCount; i++)
    {
        free_result((*results)->PanoramaResults[i]);
    }
    free((*results)->PanoramaResults);
    free(*results);
    *results = NULL;
}

void DPS_FreeDMBitmap(BitmapInfo **bitmap)
{
    if (bitmap == NULL || *bitmap == NULL)
    {
        return;
    }
    free((*bitmap)->pPalette);
    free((*bitmap)->pImageData);
    free(*bitmap);
    *bitmap = NULL;
}

/* Writes a B,G,R frame as a PNG file; stb_image_write takes R,G,B. */
static int write_block(const Instance *inst, const Frame *frame, const char *path)
{
    int stride = row_size(inst->width);
    unsigned char *rgb = malloc((size_t)inst->width * inst->height * 3);
    int written;

    for (int y = 0; y < inst->height; y++)
    {
        for (int x = 0; x < inst->width; x++)
        {
            const unsigned char *p = frame->bgr + y * stride + x * 3;
            unsigned char *q = rgb + (y * inst->width + x) * 3;
            q[0] = p[2];
            q[1] = p[1];
            q[2] = p[0];
        }
    }
    written = stbi_write_png(path, inst->width, inst->height, 3, rgb, inst->width * 3);
    free(rgb);
    return written;
}

static PanoramaResult *make_result(const Instance *inst, const Run *run)
{
    PanoramaResult *result = calloc(1, sizeof(PanoramaResult));
    int size = row_size(inst->width) * inst->height;

    result->barcodeNumber = run->codeCount;
    if (run->codeCount > 0)
    {
        result->barcodes = malloc(sizeof(BarcodeInfo *) * run->codeCount);
    }
    for (int c = 0; c < run->codeCount; c++)
    {
        BarcodeInfo *code = malloc(sizeof(BarcodeInfo));
        *code = run->codes[c];
        code->barcodeFormatString = copy_string(run->codes[c].barcodeFormatString);
        code->barcodeFormatString_2 = copy_string(run->codes[c].barcodeFormatString_2);
        code->barcodeText = copy_string(run->codes[c].barcodeText);
        code->barcodeBytes = malloc(code->barcodeBytesLength + 1);
        memcpy(code->barcodeBytes, run->codes[c].barcodeBytes, code->barcodeBytesLength + 1);
        result->barcodes[c] = code;
    }
    result->imageNumber = run->frameCount;
    result->resultImgs = malloc(sizeof(BitmapInfo *) * run->frameCount);
    result->positionInfoOfImgs = malloc(sizeof(PositionInfo *) * run->frameCount);
    result->leftBorder = run->frames[0].x;
    result->rightBorder = run->frames[0].x + inst->width;
    for (int f = 0; f < run->frameCount; f++)
    {
        const Frame *frame = &run->frames[f];
        BitmapInfo *image = calloc(1, sizeof(BitmapInfo));
        PositionInfo *position = calloc(1, sizeof(PositionInfo));
        char path[4352] = "";

        image->iWidth = inst->width;
        image->iHeight = inst->height;
        image->iBitCount = 24;
        if (inst->blockPath[0] != '\0')
        {
            size_t end = strlen(inst->blockPath);
            snprintf(path, sizeof(path), "%s%sblock_%d_%d.png", inst->blockPath,
                inst->blockPath[end - 1] == '/' ? "" : "/", inst->session, frame->index);
            write_block(inst, frame, path);
        }
        else
        {
            image->iImageSize = size;
            image->pImageData = malloc(size);
            memcpy(image->pImageData, frame->bgr, size);
        }
        position->Xposition = frame->x;
        position->blockImgSavePath = copy_string(path);
        result->resultImgs[f] = image;
        result->positionInfoOfImgs[f] = position;
        result->leftBorder = frame->x < result->leftBorder ? frame->x : result->leftBorder;
        if (frame->x + inst->width > result->rightBorder)
        {
            result->rightBorder = frame->x + inst->width;
        }
    }
    result->lowerBorder = inst->height;
    result->stitchedImgsNum = run->frameCount;
    result->indexOfFirstFrameInResultImg = run->frames[0].index;
    result->indexOfLastFrameInResultImg = run->frames[run->frameCount - 1].index;
    return result;
}

static PanoramaResultArray *make_results(const Instance *inst)
{
    PanoramaResultArray *results = malloc(sizeof(PanoramaResultArray));

    results->resultCount = inst->runCount;
    results->PanoramaResults = malloc(sizeof(PanoramaResult *) * inst->runCount);
    for (int r = 0; r < inst->runCount; r++)
    {
        results->PanoramaResults[r] = make_result(inst, &inst->runs[r]);
    }
    return results;
}

int DPS_GetFinalResults(Instance *inst, PanoramaResultArray **results)
{
    if (inst == NULL || results == NULL)
    {
        return DPSERR_NULL_POINTER;
    }
    if (inst->started)
    {
        return DPSERR_PANORAMA_NOT_STOP;
    }
    if (inst->runCount == 0)
    {
        return DPSERR_STITCHED_IMAGE_NOT_EXISTS;
    }
    *results = make_results(inst);
    return DPS_SUCCESS;
}

int DPS_GetCompleteResultImage(const PanoramaResult *result, BitmapInfo **complete)
{
    BitmapInfo *canvas;
    int width;
    int height;
    int stride;

    if (result == NULL || complete == NULL)
    {
        return DPSERR_NULL_POINTER;
    }
    width = result->rightBorder - result->leftBorder;
    height = result->lowerBorder - result->upperBorder;
    if (width <= 0 || height <= 0)
    {
        return DPSERR_PARAMETER_VALUE_INVALID;
    }
    stride = row_size(width);
    canvas = calloc(1, sizeof(BitmapInfo));
    canvas->iWidth = width;
    canvas->iHeight = height;
    canvas->iBitCount = 24;
    canvas->iImageSize = stride * height;
    canvas->pImageData = calloc(1, (size_t)canvas->iImageSize);
    for (int i = 0; i < result->imageNumber; i++)
    {
        const BitmapInfo *image = result->resultImgs[i];
        const PositionInfo *position = result->positionInfoOfImgs[i];
        const char *path = position->blockImgSavePath;
        unsigned char *loaded = NULL;
        const unsigned char *pixels = image->pImageData;
        int w = image->iWidth;
        int h = image->iHeight;
        int bytes = image->iBitCount / 8;
        int from = h > 0 ? image->iImageSize / h : 0;
        int red = 2;
        int blue = 0;

        if (path != NULL && strlen(path) >= 3)
        {
            loaded = stbi_load(path, &w, &h, &bytes, 3);
            if (loaded == NULL)
            {
                DPS_FreeDMBitmap(&canvas);
                return DPSERR_IMAGE_READ_FAILED;
            }
            pixels = loaded;
            bytes = 3;
            from = w * 3;
            red = 0;
            blue = 2;
        }
        for (int y = 0; pixels != NULL && bytes > 0 && y < h; y++)
        {
            int cy = position->Yposition - result->upperBorder + y;
            for (int x = 0; cy >= 0 && cy < height && x < w; x++)
            {
                int cx = position->Xposition - result->leftBorder + x;
                const unsigned char *p = pixels + y * from + x * bytes;
                unsigned char *q = canvas->pImageData + cy * stride + cx * 3;
                if (cx < 0 || cx >= width)
                {
                    continue;
                }
                q[0] = bytes < 3 ? p[0] : p[blue];
                q[1] = bytes < 3 ? p[0] : p[1];
                q[2] = bytes < 3 ? p[0] : p[red];
            }
        }
        stbi_image_free(loaded);
    }
    *complete = canvas;
    return DPS_SUCCESS;
}

int DPS_SetBlockImgSavePath(Instance *inst, const char *path)
{
    struct stat info;

    if (inst == NULL)
    {
        return DPSERR_NULL_POINTER;
    }
    if (path == NULL || path[0] == '\0')
    {
        inst->blockPath[0] = '\0';
        return DPS_SUCCESS;
    }
    if (stat(path, &info) != 0 || !S_ISDIR(info.st_mode) || strlen(path) >= sizeof(inst->blockPath))
    {
        return DPSERR_FILE_NOT_FOUND;
    }
    strcpy(inst->blockPath, path);
    return DPS_SUCCESS;
}

/* ------------------------------------------------------------------ sessions and frames */

static int start_session(Instance *inst, int byBuffer)
{
    if (inst == NULL)
    {
        return DPSERR_NULL_POINTER;
    }
    if (inst->started)
    {
        return DPSERR_PANORAMA_ALREADY_STARTED;
    }
    clear_runs(inst);
    inst->session = ++s_sessionCount;
    inst->started = 1;
    inst->byBuffer = byBuffer;
    inst->interrupted = 0;
    inst->appended = 0;
    inst->placed = 0;
    inst->overlapRate = 0;
    return DPS_SUCCESS;
}

int DPS_StartPanoramaStitchingByFile(Instance *inst)
{
    int code = start_session(inst, 0);

    if (code == DPS_SUCCESS)
    {
        inst->width = 0;
        inst->height = 0;
    }
    return code;
}

int DPS_StartPanoramaStitchingByBuffer(Instance *inst, int width, int height, int stride, int format)
{
    int bytes = format == IPF_GRAYSCALED ? 1 : format == IPF_RGB_888 ? 3 : format == IPF_ARGB_8888 ? 4 : 0;
    int code;

    if (inst != NULL && !inst->started && bytes == 0)
    {
        return DPSERR_BPP_NOT_SUPPORTED;
    }
    if (inst != NULL && !inst->started && (width <= 0 || height <= 0 || stride < width * bytes))
    {
        return DPSERR_PARAMETER_VALUE_INVALID;
    }
    code = start_session(inst, 1);
    if (code == DPS_SUCCESS)
    {
        inst->width = width;
        inst->height = height;
        inst->stride = stride;
        inst->bytesPerPixel = bytes;
    }
    return code;
}

void DPS_StopPanoramaStitching(Instance *inst)
{
    if (inst != NULL)
    {
        inst->started = 0;
    }
}

void DPS_WaitForFinishStitching(Instance *inst)
{
    /* Every frame is placed within its Append call, so nothing is left to wait for. */
}

int DPS_GetRunningState(Instance *inst, RunningState *state)
{
    if (inst == NULL || state == NULL)
    {
        return DPSERR_NULL_POINTER;
    }
    state->overlapAreaRate = inst->overlapRate;
    state->stitchRate = inst->appended > 0 ? inst->placed * 100 / inst->appended : 0;
    state->totalDecodeFrameCount = inst->appended;
    return DPS_SUCCESS;
}

/* Mean absolute grey difference over the columns both frames cover, b shifted right of a. */
static double difference(const Instance *inst, const Frame *a, const Frame *b, int shift)
{
    int w = inst->width;
    int from = shift > 0 ? shift : 0;
    int to = shift > 0 ? w : w + shift;
    int rowStep = 1 + inst->height / 64;
    int columnStep = 1 + (to - from) / 128;
    long total = 0;
    long count = 0;

    for (int y = 0; y < inst->height; y += rowStep)
    {
        const unsigned char *pa = a->grey + y * w;
        const unsigned char *pb = b->grey + y * w - shift;
        for (int x = from; x < to; x += columnStep)
        {
            total += abs(pa[x] - pb[x]);
            count++;
        }
    }
    return (double)total / count;
}

/* Places a frame whose pixels have been taken: beside the frame before it, or in a new run. */
static void place_frame(Instance *inst, Frame *frame, int isVistaImg)
{
    Run *run = inst->runCount > 0 ? &inst->runs[inst->runCount - 1] : NULL;
    int overlaps = 0;

    frame->index = inst->appended++;
    frame->x = 0;
    if (!inst->interrupted && run != NULL)
    {
        const Frame *before = &run->frames[run->frameCount - 1];
        int w = inst->width;
        int limit = w - (w + 9) / 10;
        int best = 0;
        double least = -1;
        for (int shift = -limit; shift <= limit; shift++)
        {
            double d = difference(inst, before, frame, shift);
            if (least < 0 || d < least)
            {
                least = d;
                best = shift;
            }
        }
        overlaps = least <= MAX_MATCH_DIFFERENCE;
        if (overlaps)
        {
            frame->x = before->x + best;
            inst->overlapRate = (float)(w - abs(best)) / w;
        }
        else if (!inst->settings.ifAllowImgSegmentation)
        {
            inst->interrupted = 1;
            if (inst->errorCallback != NULL)
            {
                inst->errorCallback(DPSERR_STITCH_ALREADY_INTERRUPTTED, inst->errorUser);
            }
        }
    }
    if (inst->interrupted)
    {
        free(frame->bgr);
        free(frame->grey);
    }
    else
    {
        if (!overlaps)
        {
            inst->runs = realloc(inst->runs, sizeof(Run) * (inst->runCount + 1));
            run = &inst->runs[inst->runCount++];
            memset(run, 0, sizeof(*run));
            inst->overlapRate = 0;
        }
        run->frames = realloc(run->frames, sizeof(Frame) * (run->frameCount + 1));
        run->frames[run->frameCount++] = *frame;
        inst->placed++;
        read_barcodes(inst, run, frame);
    }
    if (isVistaImg && inst->resultCallback != NULL && inst->runCount > 0)
    {
        PanoramaResultArray *results = make_results(inst);
        inst->resultCallback(&results, inst->resultUser);
        DPS_FreePanoramaResults(&results);
    }
}

/* Takes pixels of bytes per pixel (1 grey, 3 B,G,R or 4 B,G,R,A, or 3 R,G,B when rgb is set). */
static void take_pixels(const Instance *inst, Frame *frame, const unsigned char *pixels, int stride, int bytes, int rgb)
{
    int rowBytes = row_size(inst->width);

    frame->bgr = calloc(1, (size_t)rowBytes * inst->height);
    frame->grey = malloc((size_t)inst->width * inst->height);
    for (int y = 0; y < inst->height; y++)
    {
        for (int x = 0; x < inst->width; x++)
        {
            const unsigned char *p = pixels + y * stride + x * bytes;
            unsigned char *q = frame->bgr + y * rowBytes + x * 3;
            q[0] = bytes == 1 ? p[0] : p[rgb ? 2 : 0];
            q[1] = bytes == 1 ? p[0] : p[1];
            q[2] = bytes == 1 ? p[0] : p[rgb ? 0 : 2];
            frame->grey[y * inst->width + x] = (unsigned char)((q[2] * 299 + q[1] * 587 + q[0] * 114) / 1000);
        }
    }
}

int DPS_AppendNewFrameByFile(Instance *inst, const char *fileName, int isVistaImg)
{
    Frame frame;
    FILE *file;
    unsigned char *pixels;
    int width;
    int height;
    int channels;

    if (inst == NULL || fileName == NULL)
    {
        return DPSERR_NULL_POINTER;
    }
    if (!inst->started)
    {
        return DPSERR_PANORAMA_NOT_STARTED;
    }
    if (inst->byBuffer)
    {
        return DPSERR_PANORAMA_STARTED_BY_BUFFER;
    }
    file = fopen(fileName, "rb");
    if (file == NULL)
    {
        return DPSERR_FILE_NOT_FOUND;
    }
    pixels = stbi_load_from_file(file, &width, &height, &channels, 3);
    fclose(file);
    if (pixels == NULL)
    {
        return DPSERR_IMAGE_READ_FAILED;
    }
    if (inst->width != 0 && (width != inst->width || height != inst->height))
    {
        stbi_image_free(pixels);
        return DPSERR_FILE_NOT_AVAILABLE;
    }
    inst->width = width;
    inst->height = height;
    take_pixels(inst, &frame, pixels, width * 3, 3, 1);
    stbi_image_free(pixels);
    place_frame(inst, &frame, isVistaImg);
    return DPS_SUCCESS;
}

int DPS_AppendNewFrameByBuffer(Instance *inst, const unsigned char *buffer, int isVistaImg)
{
    Frame frame;

    if (inst == NULL || buffer == NULL)
    {
        return DPSERR_NULL_POINTER;
    }
    if (!inst->started)
    {
        return DPSERR_PANORAMA_NOT_STARTED;
    }
    if (!inst->byBuffer)
    {
        return DPSERR_PANORAMA_STARTED_BY_FILE;
    }
    take_pixels(inst, &frame, buffer, inst->stride, inst->bytesPerPixel, 0);
    place_frame(inst, &frame, isVistaImg);
    return DPS_SUCCESS;
}
