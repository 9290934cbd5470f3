/*
 * Stand-in for MicroChipAPILib.dll, the bootloader library that comes with the instruments. It
 * simulates one bootloader: a hex file is loaded into memory, and the bootloader commands of
 * APIWrapper.SendCommand (erase 2, program 3, CRC check 4, run 5) succeed only in that order.
 * Encryption is a XOR with a fixed key, so an encrypted file decrypts back to the original.
 * Ping answers for loopback hosts and never sends anything. Built for Linux by the test project
 * as MicroChipAPILib.dll.so, the name .NET probes for the DllImport "MicroChipAPILib.dll".
 *
 * Like the library, every call that answers true or false returns a one-byte bool: only the low
 * byte of the return register holds it. The bytes above it are left set, as a real call may leave
 * them, so a caller that reads more than that one byte takes a false for true.
 */
#include <stdbool.h>
#include "IntelHex.h"

enum { READ_BOOT_INFO = 1, ERASE_FLASH, PROGRAM_FLASH, READ_CRC, JMP_TO_APP };
enum { REQUESTTIMEOUT, RECEIVEDECHOREPLY };

typedef struct {
    bool bootloaderConnected, erased, programmed, verified;
    uint8_t *image;
    uint32_t length, origin;
} Bootloader;

typedef uint32_t OneByteBool;

static OneByteBool oneByteBool(int value) { return 0xFFFFFF00u | (value != 0); }

static const uint8_t key[] = { 0x5A, 0xC3, 0x96, 0x3C };

static void crypt(uint8_t *data, long size)
{
    for (long i = 0; i < size; i++)
        data[i] ^= key[i % (long)sizeof key];
}

static int writeFile(const char *path, const void *data, size_t size)
{
    FILE *file = path && *path ? fopen(path, "wb") : NULL;
    int written = file && fwrite(data, 1, size, file) == size;
    if (file)
        fclose(file);
    return written;
}

/* Writes a file's bytes through the XOR transform into another file. */
static int cryptFile(const char *from, const char *to)
{
    long size;
    char *data = readFile(from, &size);
    int written = data != NULL;
    if (data) {
        crypt((uint8_t *)data, size);
        written = writeFile(to, data, (size_t)size);
    }
    free(data);
    return written;
}

int mlblapi_enumerateDevices(int type, uint16_t *instances)
{
    (void)type;
    instances[0] = 0;
    return 1;
}

void *mlblapi_createUSBInstance(int type, uint16_t instance)
{
    (void)type;
    (void)instance;
    return calloc(1, sizeof(Bootloader));
}

void *mlblapi_createEthInstance(const char *ip)
{
    return ip && *ip ? calloc(1, sizeof(Bootloader)) : NULL;
}

void *mlblapi_destroyInstance(void *instance)
{
    if (instance)
        free(((Bootloader *)instance)->image);
    free(instance);
    return NULL;
}

OneByteBool mlblapi_openPort(void *instance) { return oneByteBool(instance != NULL); }

OneByteBool mlblapi_closePort(void *instance) { return oneByteBool(instance != NULL); }

OneByteBool mlblapi_connectBootloader(void *instance)
{
    Bootloader *boot = instance;
    if (boot)
        boot->bootloaderConnected = true;
    return oneByteBool(boot != NULL);
}

OneByteBool mlblapi_resetMCUBoot(void *instance) { return oneByteBool(instance != NULL); }

static int sendCommand(void *instance, char command, unsigned retries, unsigned retryDelayInMs)
{
    Bootloader *boot = instance;
    (void)retries;
    (void)retryDelayInMs;
    if (!boot || !boot->bootloaderConnected)
        return 0;
    switch (command) {
    case READ_BOOT_INFO:
        return 1;
    case ERASE_FLASH:
        boot->erased = true;
        boot->programmed = boot->verified = false;
        return 1;
    case PROGRAM_FLASH:
        return boot->programmed = boot->erased && boot->image != NULL;
    case READ_CRC:
        return boot->verified = boot->programmed;
    case JMP_TO_APP:
        return boot->verified;
    default:
        return 0;
    }
}

OneByteBool mlblapi_sendCommand(void *instance, char command, unsigned retries, unsigned retryDelayInMs)
{
    return oneByteBool(sendCommand(instance, command, retries, retryDelayInMs));
}

static int loadHex(void *instance, const char *path, int isEncrypted)
{
    Bootloader *boot = instance;
    long size;
    char *text = boot ? readFile(path, &size) : NULL;
    uint8_t *image;
    uint32_t length, origin;
    if (!text)
        return 0;
    if (isEncrypted)
        crypt((uint8_t *)text, size);
    if (parseIntelHex(text, &image, &length, &origin) != 0) {
        free(text);
        return 0;
    }
    free(text);
    free(boot->image);
    boot->image = image;
    boot->length = length;
    boot->origin = origin;
    return 1;
}

OneByteBool mlblapi_loadHex(void *instance, const char *path, int isEncrypted)
{
    return oneByteBool(loadHex(instance, path, isEncrypted));
}

OneByteBool mlblapi_encryptHex(void *instance, const char *path, const char *encryptedPath)
{
    return oneByteBool(instance != NULL && cryptFile(path, encryptedPath));
}

OneByteBool mlblapi_decryptHex(void *instance, const char *encryptedPath, const char *path)
{
    return oneByteBool(instance != NULL && cryptFile(encryptedPath, path));
}

/*
 * Writes the loaded memory to a file: rebuilt as Intel HEX when reconstruct is set, else as raw
 * bytes, and encrypted when encrypt is set.
 */
static int dumpMemory(void *instance, int reconstruct, int encrypt, const char *path)
{
    Bootloader *boot = instance;
    char *out;
    size_t size = 0;
    int written;
    if (!boot || !boot->image)
        return 0;
    out = malloc(boot->length * 3 + (boot->length / 16 + 3) * 20);
    if (!reconstruct) {
        memcpy(out, boot->image, boot->length);
        size = boot->length;
    } else {
        uint32_t upper = UINT32_MAX;
        for (uint32_t at = 0; at < boot->length; at += 16) {
            uint32_t address = boot->origin + at, count = boot->length - at < 16 ? boot->length - at : 16;
            unsigned sum;
            if (address >> 16 != upper) {
                upper = address >> 16;
                sum = 2 + 4 + (upper >> 8) + (upper & 0xFF);
                size += (size_t)sprintf(out + size, ":02000004%04X%02X\n", upper, (0x100 - (sum & 0xFF)) & 0xFF);
            }
            sum = count + ((address >> 8) & 0xFF) + (address & 0xFF);
            size += (size_t)sprintf(out + size, ":%02X%04X00", count, address & 0xFFFF);
            for (uint32_t i = 0; i < count; i++) {
                sum += boot->image[at + i];
                size += (size_t)sprintf(out + size, "%02X", boot->image[at + i]);
            }
            size += (size_t)sprintf(out + size, "%02X\n", (0x100 - (sum & 0xFF)) & 0xFF);
        }
        size += (size_t)sprintf(out + size, ":00000001FF\n");
    }
    if (encrypt)
        crypt((uint8_t *)out, (long)size);
    written = writeFile(path, out, size);
    free(out);
    return written;
}

OneByteBool mlblapi_dumpMemory(void *instance, int reconstruct, int encrypt, const char *path)
{
    return oneByteBool(dumpMemory(instance, reconstruct, encrypt, path));
}

/* Answers loopback hosts with an echo reply and others with a timeout, without sending anything. */
OneByteBool mlblapi_ping(const char *host, int *result)
{
    if (!host || !*host)
        return oneByteBool(0);
    *result = strncmp(host, "127.", 4) == 0 || strcmp(host, "localhost") == 0 || strcmp(host, "::1") == 0
        ? RECEIVEDECHOREPLY : REQUESTTIMEOUT;
    return oneByteBool(1);
}
