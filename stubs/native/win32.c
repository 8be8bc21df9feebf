/*
 * Stand-in for the three Windows calls that Intel.SBA.Utils makes into User32.dll, kernel32.dll
 * and advapi32.dll, which Mono cannot load here; Intel.SBA.Utils.dll.config maps those names to
 * this library.
 *   GetLastInputInfo: there is no input device here, so the last input is the moment this
 *                     library was loaded, on the clock that Environment.TickCount reads under Mono.
 *   GetUserGeoID:     the nation GEOID in the environment variable USER_GEOID, else -1
 *                     (GEOID_NOT_AVAILABLE).
 *   RevertToSelf:     no thread impersonates here, so there is nothing to revert.
 */
#include <stdint.h>
#include <stdlib.h>
#include <time.h>

typedef struct
{
    uint32_t cbSize;
    uint32_t dwTime;
} LASTINPUTINFO;

static uint32_t last_input_tick;

/* Environment.TickCount under Mono is CLOCK_MONOTONIC_COARSE in milliseconds, cut to 32 bits. */
static uint32_t tick_count(void)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC_COARSE, &now);
    return (uint32_t)((int64_t)now.tv_sec * 1000 + now.tv_nsec / 1000000);
}

__attribute__((constructor)) static void on_load(void)
{
    last_input_tick = tick_count();
}

int GetLastInputInfo(LASTINPUTINFO *plii)
{
    plii->dwTime = last_input_tick;
    return 1;
}

int32_t GetUserGeoID(int32_t geoClass)
{
    const char *geoId = getenv("USER_GEOID");
    return geoId != NULL && *geoId != '\0' ? atoi(geoId) : -1;
}

int RevertToSelf(void)
{
    return 1;
}
