/* Stand-in for the filter-wheel driver EFW_filter(_x64).dll (absent): simulates one wheel of 8 slots.
   A move takes MOVE_MS per slot; while it runs the position reads -1. */
#include <string.h>
#include <time.h>

enum { EFW_SUCCESS = 0, EFW_ERROR_INVALID_INDEX, EFW_ERROR_INVALID_ID, EFW_ERROR_INVALID_VALUE,
       EFW_ERROR_REMOVED, EFW_ERROR_MOVING, EFW_ERROR_ERROR_STATE, EFW_ERROR_GENERAL_ERROR };

typedef struct { int ID; char Name[64]; int slotNum; } EFW_INFO;

#define WHEEL_ID 1
#define SLOTS 8
#define MOVE_MS 50

static int opened, homed, removed, target;
static long long arrive_ms;

static long long now_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (long long)ts.tv_sec * 1000 + ts.tv_nsec / 1000000;
}

static int check(int id)
{
    if (id != WHEEL_ID) return EFW_ERROR_INVALID_ID;
    if (removed) return EFW_ERROR_REMOVED;
    return opened ? EFW_SUCCESS : EFW_ERROR_ERROR_STATE;
}

static int current(void) { return now_ms() < arrive_ms ? -1 : target; }

static void move_to(int slot, int steps) { target = slot; arrive_ms = now_ms() + (long long)steps * MOVE_MS; }

int EFWGetNum(void) { return removed ? 0 : 1; }

int EFWGetID(int index, int *id)
{
    if (index < 0 || index >= EFWGetNum()) return EFW_ERROR_INVALID_INDEX;
    *id = WHEEL_ID;
    return EFW_SUCCESS;
}

int EFWOpen(int id)
{
    if (id != WHEEL_ID) return EFW_ERROR_INVALID_ID;
    if (removed) return EFW_ERROR_REMOVED;
    opened = 1;
    if (!homed) { homed = 1; move_to(0, SLOTS); } /* a wheel finds slot 0 when first opened */
    return EFW_SUCCESS;
}

int EFWClose(int id)
{
    if (id != WHEEL_ID) return EFW_ERROR_INVALID_ID;
    if (removed) return EFW_ERROR_REMOVED;
    opened = 0;
    return EFW_SUCCESS;
}

int EFWGetProperty(int id, EFW_INFO *info)
{
    int r = check(id);
    if (r != EFW_SUCCESS) return r;
    memset(info, 0, sizeof *info);
    info->ID = WHEEL_ID;
    strcpy(info->Name, "EFW stand-in");
    info->slotNum = SLOTS;
    return EFW_SUCCESS;
}

int EFWGetPosition(int id, int *pos)
{
    int r = check(id);
    if (r != EFW_SUCCESS) return r;
    *pos = current();
    return EFW_SUCCESS;
}

int EFWSetPosition(int id, int pos)
{
    int r = check(id), steps;
    if (r != EFW_SUCCESS) return r;
    if (pos < 0 || pos >= SLOTS) return EFW_ERROR_INVALID_VALUE;
    if (current() < 0) return EFW_ERROR_MOVING;
    steps = pos > target ? pos - target : target - pos;
    move_to(pos, steps);
    return EFW_SUCCESS;
}

int EFWCalibrate(int id)
{
    int r = check(id);
    if (r != EFW_SUCCESS) return r;
    if (current() < 0) return EFW_ERROR_MOVING;
    move_to(0, SLOTS);
    return EFW_SUCCESS;
}

/* Not in the driver: lets a test unplug (1) or replug (0) the simulated wheel. */
void EFWStubSetRemoved(int value) { removed = value; if (value) opened = 0; }
