/*
 * Stand-in for UpdateServiceCProxy.dll, the client of an update service that can't be had here;
 * Intel.SBA.Utils.dll.config maps that name to this library. It exports only the RMM_ calls that
 * UpdateUtils makes, answers in TangoCreekBaseClass.CommandStatus codes and serves updates from
 * a folder, the update store, that the environment variable UPDATE_SERVICE_STORE names. A service
 * offering is the store's subfolder named by its id; it holds an update as a file named package,
 * and once downloaded as a file named ready, which installing runs with /bin/sh.
 */
#include <limits.h>
#include <spawn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <sys/stat.h>
#include <sys/wait.h>
#include <time.h>
#include <unistd.h>

/* TangoCreekBaseClass.CommandStatus */
#define STATUS_OK 0
#define STATUS_UNKNOWN_SERVICE_OFFERING 0x5002
#define STATUS_UPDATE_SERVICE_NOT_INSTALLED 0x5007
#define STATUS_DOWNLOAD_ERROR 0x500c
#define STATUS_INSTALL_ERROR 0x500d

/* UpdateUtils.SbaUpdateStatus */
#define UPDATE_NONE 0
#define UPDATE_AVAILABLE 1
#define UPDATE_READY_TO_INSTALL 3

/* UpdateUtils.DownloadStatus */
#define DOWNLOAD_READY_TO_INSTALL 1
#define DOWNLOAD_IN_PROGRESS 2
#define DOWNLOAD_ERROR 3

/* UpdateUtils.DownloadProgressInfo */
typedef struct
{
    uint64_t currentBytes;
    uint64_t totalBytes;
    uint64_t bytesPerSecond;
} DownloadProgressInfo;

typedef int32_t (*EventCallback)(int32_t eventCode, void *statusInformation, uint32_t dwFiles, void *userData);

typedef struct
{
    char offering[PATH_MAX];
    EventCallback callback;
    void *userData;
} Session;

extern char **environ;

static void offering_file(const Session *session, const char *name, char *path)
{
    snprintf(path, PATH_MAX, "%s/%s", session->offering, name);
}

static int file_exists(const Session *session, const char *name)
{
    char path[PATH_MAX];
    offering_file(session, name, path);
    return access(path, F_OK) == 0;
}

static void notify(const Session *session, int32_t eventCode, DownloadProgressInfo *info)
{
    if (session->callback != NULL)
    {
        session->callback(eventCode, info, 1, session->userData);
    }
}

int RMM_InitUpdate(const char *domainId, const char *serviceOfferingId, Session **handle)
{
    const char *store = getenv("UPDATE_SERVICE_STORE");
    struct stat info;
    *handle = NULL;
    if (store == NULL || *store == '\0')
    {
        return STATUS_UPDATE_SERVICE_NOT_INSTALLED;
    }

    Session *session = calloc(1, sizeof(Session));
    snprintf(session->offering, PATH_MAX, "%s/%s", store, serviceOfferingId);
    if (stat(session->offering, &info) != 0 || !S_ISDIR(info.st_mode))
    {
        free(session);
        return STATUS_UNKNOWN_SERVICE_OFFERING;
    }

    *handle = session;
    return STATUS_OK;
}

int RMM_SetEventCallback(Session *session, EventCallback callback, void *userData)
{
    session->callback = callback;
    session->userData = userData;
    return STATUS_OK;
}

int RMM_GetUpdateStatus(Session *session, void *constraintsAttributes, int32_t *status)
{
    *status = file_exists(session, "ready") ? UPDATE_READY_TO_INSTALL
        : file_exists(session, "package") ? UPDATE_AVAILABLE : UPDATE_NONE;
    return STATUS_OK;
}

/* Downloads the package: copies it to ready, reporting the progress to the session's callback. */
int RMM_PrepareForInstall(Session *session)
{
    char packagePath[PATH_MAX], partPath[PATH_MAX], readyPath[PATH_MAX], buffer[4096];
    DownloadProgressInfo progress = { 0, 0, 0 };
    struct stat info;
    struct timespec start, now;
    size_t count;
    offering_file(session, "package", packagePath);
    offering_file(session, "ready.part", partPath);
    offering_file(session, "ready", readyPath);

    FILE *package = fopen(packagePath, "rb");
    FILE *part = package != NULL ? fopen(partPath, "wb") : NULL;
    if (part == NULL)
    {
        if (package != NULL)
        {
            fclose(package);
        }
        notify(session, DOWNLOAD_ERROR, &progress);
        return STATUS_DOWNLOAD_ERROR;
    }

    fstat(fileno(package), &info);
    progress.totalBytes = (uint64_t)info.st_size;
    clock_gettime(CLOCK_MONOTONIC, &start);
    while ((count = fread(buffer, 1, sizeof(buffer), package)) > 0)
    {
        fwrite(buffer, 1, count, part);
        progress.currentBytes += count;
        clock_gettime(CLOCK_MONOTONIC, &now);
        int64_t elapsed = (now.tv_sec - start.tv_sec) * 1000000000LL + (now.tv_nsec - start.tv_nsec);
        progress.bytesPerSecond = elapsed > 0 ? progress.currentBytes * 1000000000ULL / (uint64_t)elapsed : progress.currentBytes;
        notify(session, DOWNLOAD_IN_PROGRESS, &progress);
    }

    int failed = ferror(package) | ferror(part);
    fclose(package);
    failed |= fclose(part);
    if (failed || rename(partPath, readyPath) != 0)
    {
        remove(partPath);
        notify(session, DOWNLOAD_ERROR, &progress);
        return STATUS_DOWNLOAD_ERROR;
    }

    notify(session, DOWNLOAD_READY_TO_INSTALL, &progress);
    return STATUS_OK;
}

/* Installs the downloaded package: runs ready with /bin/sh; on success the update is gone. */
int RMM_LaunchInstall(Session *session)
{
    char readyPath[PATH_MAX], packagePath[PATH_MAX];
    char *argv[] = { "sh", readyPath, NULL };
    pid_t pid;
    int status;
    offering_file(session, "ready", readyPath);
    offering_file(session, "package", packagePath);

    if (posix_spawn(&pid, "/bin/sh", NULL, NULL, argv, environ) != 0
        || waitpid(pid, &status, 0) != pid
        || !WIFEXITED(status) || WEXITSTATUS(status) != 0)
    {
        return STATUS_INSTALL_ERROR;
    }

    remove(packagePath);
    remove(readyPath);
    return STATUS_OK;
}

void RMM_CleanupUpdate(Session *session)
{
    free(session);
}
