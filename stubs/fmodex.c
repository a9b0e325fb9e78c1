/*
 * Stand-in for the native FMOD Ex library and the sound device, which can't be had here: it
 * exports the calls that src/FMOD imports and plays nothing aloud. Creating a sound opens its file;
 * a channel keeps its paused and mute flags, and its position is the clock time it has spent
 * playing unpaused since it started.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

enum { OK = 0, ERR_FILE_NOTFOUND = 23 };

typedef struct
{
    int paused, mute;
    double played, resumed; /* ms played before the last resume, clock ms at that resume */
} Channel;

static double clock_ms(void)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return now.tv_sec * 1000.0 + now.tv_nsec / 1000000.0;
}

int FMOD_System_Create(void **system)
{
    static int the_system;
    *system = &the_system;
    return OK;
}

int FMOD_System_Init(void *system, int maxchannels, unsigned flags, void *extradriverdata)
{
    return OK;
}

/* Windows paths keep their backslashes: they separate folders here too */
int FMOD_System_CreateSound(void *system, const char *name, unsigned mode, void *exinfo, void **sound)
{
    char *path = strdup(name);
    for (char *c = path; *c; c++)
        if (*c == '\\')
            *c = '/';
    FILE *file = fopen(path, "rb");
    free(path);
    if (!file)
        return ERR_FILE_NOTFOUND;
    *sound = file;
    return OK;
}

int FMOD_System_PlaySound(void *system, int channelid, void *sound, int paused, Channel **channel)
{
    Channel *started = calloc(1, sizeof(Channel));
    started->paused = paused;
    started->resumed = clock_ms();
    *channel = started;
    return OK;
}

int FMOD_Channel_SetPaused(Channel *channel, int paused)
{
    if (paused && !channel->paused)
        channel->played += clock_ms() - channel->resumed;
    else if (!paused && channel->paused)
        channel->resumed = clock_ms();
    channel->paused = paused;
    return OK;
}

int FMOD_Channel_SetMute(Channel *channel, int mute)
{
    channel->mute = mute;
    return OK;
}

int FMOD_Channel_GetMute(Channel *channel, int *mute)
{
    *mute = channel->mute;
    return OK;
}

/* The game asks for milliseconds alone */
int FMOD_Channel_GetPosition(Channel *channel, unsigned *position, unsigned postype)
{
    *position = (unsigned)(channel->played + (channel->paused ? 0 : clock_ms() - channel->resumed));
    return OK;
}
