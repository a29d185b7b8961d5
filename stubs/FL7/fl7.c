/* Stand-in for the native flash loader FL7.dll (ProgramEntryPoint): no dongle or handset exists
 * here. It reads the options block as FL7Library.FL7Class.ProgramOptionsType marshals it, parses
 * the Intel hex file for real, reports the progress events of a run through the callback, and
 * writes the programmed image (lowest to highest address, gaps 0xFF) to COM<port>.img in the
 * folder that UST_FL7_IMAGES names (the current folder when unset). A bad hex file is reported
 * with ERROR_CODE_PROGRESS_EVENT and its IH_* code. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { NO_ERROR = 0, IH_OPEN_INPUT_FILE_ERROR = 17, IH_RECORD_CHECKSUM_ERROR = 18,
       IH_UNKNOWN_RECORD_TYPE_ERROR = 21, IH_SYNTAX_ERROR = 22, IH_BUFFER_OVERFLOW_ERROR = 24,
       CREATE_BIN_FILE_ERROR = 36 };
enum { BEGIN_DOWNLOAD_FLASHLOADER = 1, DOWNLOAD_FLASHLOADER, END_DOWNLOAD_FLASHLOADER,
       BEGIN_PROGRAMMING, PROGRAMMING, END_PROGRAMMING, BEGIN_ERASE = 10, ERASE_CHIP, ERASE_SECTOR,
       END_ERASE, BEGIN_CALC_CRC32, CRC32_OK = 17, END_CALC_CRC32 = 19, ERROR_CODE = 21,
       THREAD_BEGIN, THREAD_END };
enum { CHIP_ERASE_METHOD = 0 };
#define MAX_IMAGE (16u * 1024 * 1024)

typedef void (*ProgressCallback)(void *message);

typedef struct {
    uint32_t SessionId, Comport, Baudrate;
    const char *IntelHexFileName;
    uint32_t HexFileStartAddress, HexFileSize, HardCodedStartAddress, StartAddressIsHardCoded;
    uint32_t OnlyProgramInUseRegions, DontChangeInfoBlocks;
    const char *ReadBackBinFileName;
    uint32_t ReadBackStartAddress, ReadBackSize, Target, TargetFreq;
    ProgressCallback ProgressCallBackFunc;
    const char *LogFileName;
    uint32_t MailLogOn, ScreenLogOn, DebugRawDataLogOn, OptionalConfig, FlashMemoryIsRAM, NumberOfPatchCodeRecord;
    void *PatchCodeRecord;
} ProgramOptions;

typedef struct { uint32_t SessionId, Event, Start, Size, CurrentAddr, Percent; } ProgressInd;

static void report(const ProgramOptions *o, uint32_t event, uint32_t percent, uint32_t value)
{
    /* The error code sits where ProgressErrorCodeIndType puts it, right after the event. */
    ProgressInd m = { o->SessionId, event, event == ERROR_CODE ? value : 0, 0, 0, percent };
    o->ProgressCallBackFunc(&m);
}

static int hexval(const char *s, int n, uint32_t *out)
{
    uint32_t v = 0;
    for (int i = 0; i < n; i++) {
        char c = s[i];
        int d = c >= '0' && c <= '9' ? c - '0' : c >= 'A' && c <= 'F' ? c - 'A' + 10 : c >= 'a' && c <= 'f' ? c - 'a' + 10 : -1;
        if (d < 0) return 0;
        v = v << 4 | (uint32_t)d;
    }
    *out = v;
    return 1;
}

/* Reads the records into image (indexed from the lowest address); returns an error code. */
static int parse_hex(const char *name, uint8_t *image, uint32_t *low, uint32_t *high)
{
    FILE *f = fopen(name, "r");
    char line[600];
    uint32_t base = 0, count, address, type, value;
    uint8_t data[256];
    if (!f) return IH_OPEN_INPUT_FILE_ERROR;
    *low = UINT32_MAX; *high = 0;
    memset(image, 0xFF, MAX_IMAGE);
    while (fgets(line, sizeof line, f)) {
        size_t len = strcspn(line, "\r\n");
        uint32_t sum;
        if (len == 0) continue;
        if (line[0] != ':' || len < 11 || !hexval(line + 1, 2, &count) || len != 11 + 2 * count
            || !hexval(line + 3, 4, &address) || !hexval(line + 7, 2, &type)) { fclose(f); return IH_SYNTAX_ERROR; }
        sum = count + (address >> 8) + (address & 0xFF) + type;
        for (uint32_t i = 0; i <= count; i++) {
            if (!hexval(line + 9 + 2 * i, 2, &value)) { fclose(f); return IH_SYNTAX_ERROR; }
            sum += value;
            if (i < count) data[i] = (uint8_t)value;
        }
        if ((sum & 0xFF) != 0) { fclose(f); return IH_RECORD_CHECKSUM_ERROR; }
        switch (type) {
        case 0:
            for (uint32_t i = 0; i < count; i++) {
                uint32_t a = base + address + i;
                if (*low == UINT32_MAX) *low = a;
                if (a < *low || a - *low >= MAX_IMAGE) {
                    /* Keep the image indexed from the lowest address seen so far. */
                    if (a < *low && *high - a < MAX_IMAGE) {
                        memmove(image + (*low - a), image, *high - *low + 1);
                        memset(image, 0xFF, *low - a);
                        *low = a;
                    } else { fclose(f); return IH_BUFFER_OVERFLOW_ERROR; }
                }
                image[a - *low] = data[i];
                if (a > *high) *high = a;
            }
            break;
        case 1: fclose(f); return *low == UINT32_MAX ? IH_SYNTAX_ERROR : NO_ERROR;
        case 2: base = ((uint32_t)data[0] << 8 | data[1]) << 4; break;
        case 4: base = ((uint32_t)data[0] << 8 | data[1]) << 16; break;
        case 3: case 5: break;
        default: fclose(f); return IH_UNKNOWN_RECORD_TYPE_ERROR;
        }
    }
    fclose(f);
    return *low == UINT32_MAX ? IH_SYNTAX_ERROR : NO_ERROR;
}

static uint32_t crc32(const uint8_t *data, size_t size)
{
    uint32_t crc = 0xFFFFFFFFu;
    for (size_t i = 0; i < size; i++) {
        crc ^= data[i];
        for (int k = 0; k < 8; k++) crc = crc & 1 ? crc >> 1 ^ 0xEDB88320u : crc >> 1;
    }
    return ~crc;
}

int ProgramEntryPoint(const ProgramOptions *o)
{
    uint8_t *image = malloc(MAX_IMAGE), *check;
    uint32_t low, high, size;
    const char *dir = getenv("UST_FL7_IMAGES");
    char path[4096];
    FILE *out;
    int error;
    report(o, THREAD_BEGIN, 0, 0);
    error = parse_hex(o->IntelHexFileName, image, &low, &high);
    if (error == NO_ERROR) {
        size = high - low + 1;
        report(o, BEGIN_DOWNLOAD_FLASHLOADER, 0, 0);
        for (uint32_t p = 0; p <= 100; p += 25) report(o, DOWNLOAD_FLASHLOADER, p, 0);
        report(o, END_DOWNLOAD_FLASHLOADER, 100, 0);
        report(o, BEGIN_ERASE, 0, 0);
        for (uint32_t p = 0; p <= 100; p += 25)
            report(o, o->OnlyProgramInUseRegions == CHIP_ERASE_METHOD ? ERASE_CHIP : ERASE_SECTOR, p, 0);
        report(o, END_ERASE, 100, 0);
        report(o, BEGIN_PROGRAMMING, 0, 0);
        snprintf(path, sizeof path, "%s/COM%u.img", dir ? dir : ".", o->Comport);
        out = fopen(path, "wb");
        if (!out) error = CREATE_BIN_FILE_ERROR;
        for (uint32_t done = 0; out && done < size; ) {
            uint32_t chunk = size - done < 4096 ? size - done : 4096;
            fwrite(image + done, 1, chunk, out);
            done += chunk;
            report(o, PROGRAMMING, (uint32_t)((uint64_t)done * 100 / size), 0);
        }
        if (out) {
            fclose(out);
            report(o, END_PROGRAMMING, 100, 0);
            report(o, BEGIN_CALC_CRC32, 0, 0);
            check = malloc(size);
            out = fopen(path, "rb");
            if (out && fread(check, 1, size, out) == size && crc32(check, size) == crc32(image, size))
                report(o, CRC32_OK, 100, 0);
            else
                error = CREATE_BIN_FILE_ERROR;
            if (out) fclose(out);
            free(check);
            report(o, END_CALC_CRC32, 100, 0);
        }
    }
    if (error != NO_ERROR) report(o, ERROR_CODE, 0, (uint32_t)error);
    report(o, THREAD_END, 0, 0);
    free(image);
    return error;
}
