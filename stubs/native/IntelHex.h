/*
 * Part of the stand-ins for the device libraries (CommunicationManager.dll, MicroChipAPILib.dll):
 * reading files and Intel HEX text, shared by both.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* Reads a whole file into a malloc'd, NUL-terminated buffer; NULL when it cannot be read. */
static char *readFile(const char *path, long *size)
{
    FILE *file = path && *path ? fopen(path, "rb") : NULL;
    char *text = NULL;
    if (file && fseek(file, 0, SEEK_END) == 0 && (*size = ftell(file)) >= 0 && fseek(file, 0, SEEK_SET) == 0) {
        text = malloc((size_t)*size + 1);
        if (fread(text, 1, (size_t)*size, file) != (size_t)*size) {
            free(text);
            text = NULL;
        } else
            text[*size] = 0;
    }
    if (file)
        fclose(file);
    return text;
}

static int hexValue(const char *text, int digits)
{
    int value = 0;
    for (int i = 0; i < digits; i++) {
        char c = text[i];
        int digit = c >= '0' && c <= '9' ? c - '0' : c >= 'A' && c <= 'F' ? c - 'A' + 10 : c >= 'a' && c <= 'f' ? c - 'a' + 10 : -1;
        if (digit < 0)
            return -1;
        value = value * 16 + digit;
    }
    return value;
}

/*
 * Parses Intel HEX text (data, extended linear address and end-of-file records) into a malloc'd
 * image from its lowest to its highest data address, gaps filled with 0xFF. Returns 0 on success;
 * text that is not Intel HEX, a bad checksum or no data at all fails.
 */
static int parseIntelHex(const char *text, uint8_t **image, uint32_t *length, uint32_t *origin)
{
    uint32_t low = UINT32_MAX, high = 0;
    *image = NULL;
    for (int pass = 0; pass < 2; pass++) {
        const char *line = text;
        uint32_t base = 0;
        int ended = 0;
        while (!ended && *line) {
            int width = (int)strcspn(line, "\r\n"), count, address, type, sum = 0;
            if (line[0] != ':' || width < 11)
                goto fail;
            count = hexValue(line + 1, 2);
            address = hexValue(line + 3, 4);
            type = hexValue(line + 7, 2);
            if (count < 0 || address < 0 || type < 0 || width < 11 + 2 * count)
                goto fail;
            for (int i = 0; i < 5 + count; i++)
                sum += hexValue(line + 1 + 2 * i, 2);
            if ((sum & 0xFF) != 0)
                goto fail;
            uint32_t start = base + (uint32_t)address;
            if (type == 4)
                base = (uint32_t)hexValue(line + 9, 4) << 16;
            else if (type == 1)
                ended = 1;
            else if (type == 0 && pass == 0) {
                low = start < low ? start : low;
                high = start + (uint32_t)count > high ? start + (uint32_t)count : high;
            } else if (type == 0)
                for (int i = 0; i < count; i++)
                    (*image)[start - low + (uint32_t)i] = (uint8_t)hexValue(line + 9 + 2 * i, 2);
            line += strcspn(line, "\r\n");
            line += strspn(line, "\r\n");
        }
        if (pass == 0) {
            if (low >= high)
                return -1;
            *image = malloc(high - low);
            memset(*image, 0xFF, high - low);
        }
    }
    *length = high - low;
    *origin = low;
    return 0;
fail:
    free(*image);
    *image = NULL;
    return -1;
}
