/*
 * Stand-in for CommunicationManager.dll, the device library that comes with the instruments.
 * It simulates one instrument in memory so that ConnectionWrapper and CommunicationWrapper run on
 * a machine without hardware. The board ID it reports comes from the environment variable
 * IOMANAGER_SIM_BOARD_ID (default 4035). Built for Linux by the test project as
 * CommunicationManager.dll.so, the name .NET probes for the DllImport "CommunicationManager.dll".
 */
#include "IntelHex.h"

/* CONNECTIONSTATUS and CNXNAPI_STATUS share these numbers. */
enum { SUCCESS = 0, FAILED = 1, NOT_CONNECTED = 3, INVALID_INSTANCE = 4 };
enum { TRANSFER_STATUS_SUCCESS = 4 };
enum { MODULES = 8, BUFFER_SIZE = 8192, MEMORY_SIZE = 65536 };

typedef struct { int32_t major, minor, revision; } ApiVersion;
typedef struct { uint16_t index, address; } RegisterInfo;
typedef struct { uint32_t startingAddress; int32_t length; } BlockInfo;
typedef struct { char IPAddress[16], mask[16], gateway[16], MAC[18]; } EthernetInfo;
typedef struct { uint16_t boardID; char HWRev[8], FWRev[12], FPGARev[12], SN[21]; } BoardInfo;
typedef struct { uint16_t v_id, p_id, port; char deviceName[20]; } UsbDeviceInfo;
typedef struct { char portName[100], portDescr[100], portType[100]; } SerialDeviceInfo;

typedef struct {
    int connected;
    uint8_t echo[BUFFER_SIZE];
    int echoLength;
} Instance;

/* The simulated instrument. */
static EthernetInfo ethernet = { "127.0.0.1", "255.0.0.0", "127.0.0.1", "02:00:00:00:00:01" };
static int dhcp;
static uint16_t registers[MODULES][65536];
static uint16_t daughterCardRegisters[256][256];
static uint8_t memory[MEMORY_SIZE];

static uint16_t boardId(void)
{
    const char *setting = getenv("IOMANAGER_SIM_BOARD_ID");
    return (uint16_t)(setting && *setting ? atoi(setting) : 4035);
}

static int usable(Instance *instance)
{
    if (!instance)
        return INVALID_INSTANCE;
    return instance->connected ? SUCCESS : NOT_CONNECTED;
}

static int openInstance(Instance *instance, const char *param)
{
    if (!instance)
        return INVALID_INSTANCE;
    if (!param || !*param)
        return FAILED;
    instance->connected = 1;
    return SUCCESS;
}

static int closeInstance(Instance *instance)
{
    if (!instance)
        return INVALID_INSTANCE;
    instance->connected = 0;
    return SUCCESS;
}

static int sendEcho(Instance *instance, const uint8_t *data, int length)
{
    int status = usable(instance);
    if (status != SUCCESS)
        return status;
    if (length < 0 || length > BUFFER_SIZE)
        return FAILED;
    memcpy(instance->echo, data, (size_t)length);
    instance->echoLength = length;
    return SUCCESS;
}

/* Gives back the bytes of the last send, as far as the caller's buffer holds them. */
static int receiveEcho(Instance *instance, uint8_t *data, int capacity, int *receiveLength)
{
    int status = usable(instance);
    if (status != SUCCESS)
        return status;
    *receiveLength = instance->echoLength < capacity ? instance->echoLength : capacity;
    memcpy(data, instance->echo, (size_t)*receiveLength);
    instance->echoLength = 0;
    return SUCCESS;
}

static void listUsb(UsbDeviceInfo *devices, int *count)
{
    memset(devices, 0, sizeof *devices);
    devices[0].v_id = 0x04D8;
    devices[0].p_id = 0x0033;
    devices[0].port = 1;
    snprintf(devices[0].deviceName, sizeof devices[0].deviceName, "SIM-%u", boardId());
    *count = 1;
}

/* ---- ConnectionWrapper ---- */

void *ml_cnxn_createInstance(int connectionType)
{
    (void)connectionType;
    return calloc(1, sizeof(Instance));
}

void ml_cnxn_destroyInstance(void *instance) { free(instance); }

int ml_cnxn_openConnection(void *instance, const char *param, int port)
{
    (void)port;
    return openInstance(instance, param);
}

int ml_cnxn_closeConnection(void *instance) { return closeInstance(instance); }

int ml_cnxn_send(void *instance, const uint8_t *data, int length, int timeout)
{
    (void)timeout;
    return sendEcho(instance, data, length);
}

int ml_cnxn_receive(void *instance, uint8_t *data, int capacity, int timeout, int *receiveLength)
{
    (void)timeout;
    return receiveEcho(instance, data, capacity, receiveLength);
}

int ml_cnxn_get_all_devices_SRL(SerialDeviceInfo *devices, int *count)
{
    memset(devices, 0, sizeof *devices);
    strcpy(devices[0].portName, "SIM0");
    strcpy(devices[0].portDescr, "Simulated instrument");
    strcpy(devices[0].portType, "Serial");
    *count = 1;
    return SUCCESS;
}

int ml_cnxn_get_all_devices_USB(UsbDeviceInfo *devices, int *count)
{
    listUsb(devices, count);
    return SUCCESS;
}

/* ---- CommunicationWrapper ---- */

ApiVersion mlcommunication_api_version(void)
{
    ApiVersion version = { 1, 0, 0 };
    return version;
}

void *mlcommunication_createInstance(int communicationType, int connectionType)
{
    (void)communicationType;
    (void)connectionType;
    return calloc(1, sizeof(Instance));
}

void mlcommunication_destroyInstance(void *instance) { free(instance); }

int mlcommunication_openConnection(void *instance, const char *ip) { return openInstance(instance, ip); }

int mlcommunication_closeConnection(void *instance) { return closeInstance(instance); }

int mlcommunication_accessRegister(void *instance, int readWrite, RegisterInfo info, uint16_t *data)
{
    int status = usable(instance);
    if (status != SUCCESS)
        return status;
    if (info.index >= MODULES)
        return FAILED;
    if (readWrite == 0)
        *data = registers[info.index][info.address];
    else
        registers[info.index][info.address] = *data;
    return SUCCESS;
}

int mlcommunication_readBoardID(void *instance, uint16_t *id)
{
    int status = usable(instance);
    if (status == SUCCESS)
        *id = boardId();
    return status;
}

/* Blocks address the instrument's byte memory; req returns the number of bytes moved. */
static int blocks(void *instance, int count, const BlockInfo *info, uint8_t *data, int *req, int write)
{
    int status = usable(instance), offset = 0;
    if (status != SUCCESS)
        return status;
    for (int i = 0; i < count; i++) {
        if (info[i].length < 0 || info[i].startingAddress + (uint32_t)info[i].length > MEMORY_SIZE)
            return FAILED;
        if (write)
            memcpy(memory + info[i].startingAddress, data + offset, (size_t)info[i].length);
        else
            memcpy(data + offset, memory + info[i].startingAddress, (size_t)info[i].length);
        offset += info[i].length;
    }
    *req = offset;
    return SUCCESS;
}

int mlcommunication_blockWrite(void *instance, int count, const BlockInfo *info, uint8_t *data, int *req)
{
    return blocks(instance, count, info, data, req, 1);
}

int mlcommunication_blockRead(void *instance, int count, const BlockInfo *info, uint8_t *data, int *req)
{
    return blocks(instance, count, info, data, req, 0);
}

int mlcommunication_accessDaughterCardRegister(void *instance, uint16_t readWrite, uint16_t i2cAddress,
                                               uint16_t i2cData, uint16_t reg, uint16_t *data)
{
    int status = usable(instance);
    (void)i2cData;
    if (status != SUCCESS)
        return status;
    if (readWrite == 0)
        *data = daughterCardRegisters[i2cAddress & 0xFF][reg & 0xFF];
    else
        daughterCardRegisters[i2cAddress & 0xFF][reg & 0xFF] = *data;
    return SUCCESS;
}

int mlcommunication_executeHWFunction(void *instance, int functionType, int functionId, uint8_t *data,
                                      int size, int *req, int receiveTimeout)
{
    int status = usable(instance);
    (void)functionType;
    (void)functionId;
    (void)data;
    (void)receiveTimeout;
    if (status == SUCCESS)
        *req = size;
    return status;
}

int mlcommunication_getEthernetInfo(void *instance, EthernetInfo *info)
{
    int status = usable(instance);
    if (status == SUCCESS)
        *info = ethernet;
    return status;
}

int mlcommunication_setEthernetInfo(void *instance, EthernetInfo info)
{
    int status = usable(instance);
    if (status == SUCCESS)
        ethernet = info;
    return status;
}

int mlcommunication_getBoardInfo(void *instance, BoardInfo *info)
{
    int status = usable(instance);
    if (status != SUCCESS)
        return status;
    memset(info, 0, sizeof *info);
    info->boardID = boardId();
    strcpy(info->HWRev, "a");
    strcpy(info->FWRev, "1.0.0");
    strcpy(info->FPGARev, "1.0.0");
    snprintf(info->SN, sizeof info->SN, "SIM%05u", info->boardID);
    return SUCCESS;
}

int mlcommunication_setDHCPMode(void *instance, int on)
{
    int status = usable(instance);
    if (status == SUCCESS)
        dhcp = on != 0;
    return status;
}

int mlcommunication_getDHCPMode(void *instance, int *on)
{
    int status = usable(instance);
    if (status == SUCCESS)
        *on = dhcp;
    return status;
}

int mlcommunication_getAllUsbDevices(UsbDeviceInfo *devices, int *count)
{
    listUsb(devices, count);
    return SUCCESS;
}

int mlcommunication_send(void *instance, const uint8_t *data, int length, int timeout)
{
    (void)timeout;
    return sendEcho(instance, data, length);
}

int mlcommunication_receive(void *instance, uint8_t *data, int capacity, int timeout, int *receiveLength)
{
    (void)timeout;
    return receiveEcho(instance, data, capacity, receiveLength);
}

int mlcommunication_sendBinaryData(void *instance, const uint8_t *data, int length, int timeout,
                                   const char *ip, int *transferStatus)
{
    int status = usable(instance);
    (void)data;
    (void)length;
    (void)timeout;
    (void)ip;
    if (status == SUCCESS)
        *transferStatus = TRANSFER_STATUS_SUCCESS;
    return status;
}

int mlcommunication_startBootloader(void *instance) { return usable(instance); }

int mlcommunication_updateFirmware(void *instance, const uint8_t *data, int length, int timeout, const char *ip)
{
    (void)data;
    (void)length;
    (void)timeout;
    (void)ip;
    return usable(instance);
}

/* Reads an Intel HEX file into one malloc'd image, which the caller frees. */
int mlcommunication_ExtractHexData(void *instance, const char *path, uint8_t **data, uint32_t *length)
{
    long size;
    uint32_t origin;
    char *text = readFile(path, &size);
    int parsed = text ? parseIntelHex(text, data, length, &origin) : -1;
    (void)instance;
    free(text);
    if (parsed != 0) {
        *length = 0;
        return FAILED;
    }
    return SUCCESS;
}
