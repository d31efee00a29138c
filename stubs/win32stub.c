/*
 * Stand-in for the Windows display and device calls that EDIDUtil makes (user32, setupapi and
 * advapi32), so that GetEDID runs where those libraries do not exist. Mono reaches it through the
 * dllmap entries in IxviTra's App.config. The monitors are real data: every subfolder of the folder
 * named by IXVITRA_MONITORS (default /sys/class/drm, the Linux kernel's own list) that holds a
 * non-empty file "edid" is one present monitor, and that file's bytes are its EDID. One whose "edid"
 * can't be read is a present monitor whose hardware key can't be opened.
 */
#include <dirent.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6
#define ERROR_MORE_DATA 234
#define ERROR_NO_MORE_ITEMS 259
#define DISPLAY_DEVICE_ATTACHED_TO_DESKTOP 0x1
#define DISPLAY_DEVICE_PRIMARY_DEVICE 0x4
#define INVALID_HANDLE_VALUE ((uintptr_t)-1)

/* The ANSI DISPLAY_DEVICE record as EDIDUtil marshals it. */
typedef struct
{
    int32_t ByteCount;
    char DeviceName[32];
    char DeviceString[128];
    int32_t StateFlags;
    char DeviceID[128];
    char DeviceKey[128];
} DISPLAY_DEVICE;

typedef struct
{
    int32_t cbSize;
    unsigned char ClassGuid[16];
    uint32_t DevInst;
    void *Reserved;
} SP_DEVINFO_DATA;

/* An open device key: the monitor's EDID bytes. */
typedef struct
{
    unsigned char *Data;
    size_t Length;
} DEVICE_KEY;

static int ByName(const struct dirent **a, const struct dirent **b)
{
    return strcmp((*a)->d_name, (*b)->d_name);
}

/*
 * Finds the Index-th monitor, in name order; returns 1 and its EDID in Data and Length (Data NULL
 * when its "edid" can't be read), 0 when there is none.
 */
static int ReadMonitor(int Index, unsigned char **Data, size_t *Length)
{
    const char *Folder = getenv("IXVITRA_MONITORS");
    struct dirent **Entries;
    int Found = 0;
    *Data = NULL;
    *Length = 0;
    if (Folder == NULL || *Folder == '\0')
        Folder = "/sys/class/drm";
    int Count = scandir(Folder, &Entries, NULL, ByName);
    for (int i = 0; i < Count; i++)
    {
        char Path[4096];
        struct stat Info;
        snprintf(Path, sizeof(Path), "%s/%s/edid", Folder, Entries[i]->d_name);
        if (!Found && Entries[i]->d_name[0] != '.' && stat(Path, &Info) == 0)
        {
            unsigned char Buffer[32768];
            size_t Read = 0;
            FILE *File = fopen(Path, "rb");
            int Failed = File == NULL;
            if (File != NULL)
            {
                Read = fread(Buffer, 1, sizeof(Buffer), File);
                Failed = ferror(File);
                fclose(File);
            }
            if ((Failed || Read > 0) && Index-- == 0)
            {
                Found = 1;
                if (!Failed)
                {
                    *Data = malloc(Read);
                    memcpy(*Data, Buffer, Read);
                    *Length = Read;
                }
            }
        }
        free(Entries[i]);
    }
    if (Count >= 0)
        free(Entries);
    return Found;
}

/* One adapter; under it one output, attached to the desktop, while there is a monitor. */
int EnumDisplayDevices(const char *lpDevice, uint32_t iDevNum, DISPLAY_DEVICE *lpDisplayDevice, uint32_t dwFlags)
{
    unsigned char *Data;
    size_t Length;
    if (iDevNum != 0)
        return 0;
    memset(lpDisplayDevice->DeviceName, 0, sizeof(DISPLAY_DEVICE) - sizeof(int32_t));
    if (lpDevice == NULL)
    {
        strcpy(lpDisplayDevice->DeviceName, "\\\\.\\DISPLAY1");
        strcpy(lpDisplayDevice->DeviceString, "Display adapter");
        lpDisplayDevice->StateFlags = DISPLAY_DEVICE_ATTACHED_TO_DESKTOP | DISPLAY_DEVICE_PRIMARY_DEVICE;
        return 1;
    }
    if (ReadMonitor(0, &Data, &Length) == 0)
        return 0;
    free(Data);
    snprintf(lpDisplayDevice->DeviceName, sizeof(lpDisplayDevice->DeviceName), "%s\\Monitor0", lpDevice);
    strcpy(lpDisplayDevice->DeviceString, "Monitor");
    lpDisplayDevice->StateFlags = DISPLAY_DEVICE_ATTACHED_TO_DESKTOP;
    return 1;
}

/* The monitor class is the only class there is; its devices are listed when enumerated. */
void *SetupDiGetClassDevsEx(void *ClassGuid, const char *Enumerator, void *hwndParent, int32_t Flags, void *DeviceInfoSet, const char *MachineName, void *Reserved)
{
    static int DeviceSet;
    return &DeviceSet;
}

int SetupDiDestroyDeviceInfoList(void *DeviceInfoSet)
{
    return 1;
}

int SetupDiEnumDeviceInfo(void *DeviceInfoSet, int32_t MemberIndex, SP_DEVINFO_DATA *DeviceInfoData)
{
    unsigned char *Data;
    size_t Length;
    if (MemberIndex < 0 || ReadMonitor(MemberIndex, &Data, &Length) == 0)
    {
        errno = ERROR_NO_MORE_ITEMS;
        return 0;
    }
    free(Data);
    DeviceInfoData->DevInst = (uint32_t)MemberIndex;
    errno = 0;
    return 1;
}

/* Opens the device's hardware key, which holds one value: EDID; INVALID_HANDLE_VALUE when it can't. */
uintptr_t SetupDiOpenDevRegKey(void *DeviceInfoSet, SP_DEVINFO_DATA *DeviceInfoData, int32_t Scope, int32_t HwProfile, int32_t KeyType, int32_t samDesired)
{
    DEVICE_KEY *Key = calloc(1, sizeof(DEVICE_KEY));
    if (ReadMonitor((int)DeviceInfoData->DevInst, &Key->Data, &Key->Length) == 0 || Key->Data == NULL)
    {
        free(Key);
        errno = ERROR_ACCESS_DENIED;
        return INVALID_HANDLE_VALUE;
    }
    errno = 0;
    return (uintptr_t)Key;
}

uint32_t RegEnumValue(uintptr_t hKey, uint32_t dwIndex, char *lpValueName, uint32_t *lpcValueName, void *lpReserved, void *lpType, unsigned char *lpData, int32_t *lpcbData)
{
    DEVICE_KEY *Key = (DEVICE_KEY *)hKey;
    errno = 0;
    if (hKey == INVALID_HANDLE_VALUE)
        return ERROR_INVALID_HANDLE;
    if (dwIndex != 0)
        return ERROR_NO_MORE_ITEMS;
    if (*lpcValueName <= 4 || (size_t)*lpcbData < Key->Length)
    {
        *lpcbData = (int32_t)Key->Length;
        return ERROR_MORE_DATA;
    }
    strcpy(lpValueName, "EDID");
    *lpcValueName = 4;
    memcpy(lpData, Key->Data, Key->Length);
    *lpcbData = (int32_t)Key->Length;
    return 0;
}

int32_t RegCloseKey(uintptr_t hKey)
{
    DEVICE_KEY *Key = (DEVICE_KEY *)hKey;
    errno = 0;
    if (hKey == INVALID_HANDLE_VALUE)
        return ERROR_INVALID_HANDLE;
    free(Key->Data);
    free(Key);
    return 0;
}
