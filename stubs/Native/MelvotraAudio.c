// Stand-in for MelvotraAudio, the product's native audio library (the Windows build's MelvotraAudio.dll): real state, no sound.
//
// Clock: every entry point first advances all state by the CLOCK_MONOTONIC time elapsed since the previous call.
// Durations: a RIFF/WAVE file gives data bytes / byte rate; any other file is taken as 128 kbit/s (size * 8 / 128000 s);
// an http URL is fetched (to MELVOTRA_SERVER's host and port when set, keeping path and query and sending the URL's host in
// X-Original-Host, as the engine stand-in does) and measured the same way; a missing file, an answer other than 200, no
// server or an https URL without MELVOTRA_SERVER fails to load.
// Microphone: MELVOTRA_MICROPHONE names a 16-bit PCM WAV file (mono or stereo, any rate) heard as the microphone's input from
// the moment the input is enabled, at this clock, looping at its end; "denied" refuses the microphone; unset, it hears silence.
// The tuner and the note recognizer analyse the last moments of that input: the RMS level (dB) of the last 40 ms against
// rmsThreshold, the fundamental frequency within minFrequency..maxFrequency by normalised autocorrelation, and the nearest note
// of the configuration's tuning. The recognizer moves on to the next score event when a note starts on the current event's pitch
// (written pitch: concert pitch + transposition). A recording holds the microphone's samples heard while it runs.
// Callbacks: the debug function is called at once; stream, recording and mixpanel events are queued and delivered by
// AudioEngine_UiTick (called every frame on the main thread by AudioEngineBehaviour), as a real engine hands its audio
// thread's events to the UI thread.
//
// Stream callback codes (NativeAudioStreamSetCallbackFunction -> PreviewPlayerBehaviour.AudioStateCallback):
//   1 loaded (data: path)  2 load failed (data: path)  3 started  4 stopped  5 end of file
// Recording callback codes (NativeAudioRecordingSetCallbackFunction -> RecordingManagerBehaviour.AudioRecordingCallback):
//   10 recording started  11 recording stopped (data: duration ms)  12 max length reached, recording stopped (data: duration ms)
//   13 preview started  14 preview stopped  15 preview finished (reached the end)  16 exported (data: path)  17 export failed (data: path)
//   (20 and 21 are left to EVENT_RECORDING_PERMISSION_OK / _NOK, which only the C# side raises.)
// Mixpanel callback: event type 0 (MixPanelPublicEvent.AudioInitializationCompleted) after NativeAudioInitialize,
//   data "temporaryFolderPath=...;enableAAudio=0|1".
// Main player polls: NativeAudioPollTriggerEvent returns 1 once when a count-in ends (or at once when it is 0 s long, and when
// the metronome playback starts); NativeAudioPollCountInEnd returns 1 once at the same moment; NativeAudioPollCountInBeat
// returns each count-in beat once, 1-based and running, +1000000 on a measure's first beat, +2000000 on the last measure's first beat.
#define _GNU_SOURCE
#include <math.h>
#include <netdb.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <time.h>
#include <unistd.h>

typedef void (*DebugFn)(const char *);
typedef void (*StatusFn)(int, const char *);
typedef uint32_t (*ConsumeFn)(uint32_t providerId, float *interleavedFrames, uint32_t frameCount);

#pragma pack(push, 1)
typedef struct { // the detection settings that start both configurations
    double minFrequency, maxFrequency;
    float detectionThreshold; uint32_t frequencyDetectionAlgorithm, periodicityAnalysisType;
    double periodicitiesFilterHalfDecayTime;
    uint32_t smoothingFilterType, smoothingFilterLength;
    float rmsThreshold; uint32_t rmsHistoryLength; float rmsDropForNoteSplit;
} Detection;
typedef struct { // the tuning that ends both configurations
    uint32_t notesPerOctave; double referenceTuningFrequency;
    uint32_t referencePitchClassNumber; int32_t referenceOctaveNumber, referenceNoteNumber;
    char noteLabels[2048]; double noteFrequencyRatios[128]; int32_t transposition;
} Tuning;
typedef struct { // Melvotra.Audio.NoteRecognizer.Configuration
    Detection d;
    uint8_t useDynamicRmsDropNoteSplits, enablePeakBackTracking;
    double peakStrengthSimilarityFactor, hpFilterCutoffFrequency;
    uint32_t hpFilterOrder;
    Tuning t;
} RecognizerConfig;
typedef struct { Detection d; Tuning t; } TunerConfig; // Melvotra.Audio.Tuner.Configuration
typedef struct { // the note analysis that ends both results
    uint8_t noteDetected;
    double noteFrequency; uint32_t nearestNotePitchClass; int32_t nearestNoteOctave, nearestNoteNumber;
    double deviationFromNearestNote, nearestNoteFrequency; char nearestNoteString[16], nearestNoteStringTransposed[16];
} Note;
typedef struct { double timeStamp; float maxAmplitudeLevel; int32_t eventIndex, newEventIndex; Note note; } RecognizerResult; // Melvotra.Audio.NoteRecognizer.AnalysisResult
typedef struct { double timeStamp; float maxAmplitudeLevel; Note note; } TunerResult; // Melvotra.Audio.Tuner.AnalysisResultInternal
typedef struct { int16_t type; int32_t pitch; double startTime, duration; } ScoreEvent; // Melvotra.EventSequence.Event
#pragma pack(pop)

enum { MIC_IDLE = 0, MIC_PENDING = 1, MIC_AUTHORIZED = 10, MIC_DENIED = 11 };
enum { TO_STREAM, TO_RECORDING, TO_MIXPANEL };
enum { PS_STOPPED, PS_COUNTIN, PS_PLAYING };
enum { N_RECOGNIZER, N_TUNER, N_TONE, N_PLAYER };
#define PATH 1024

static pthread_mutex_t mu = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;
static DebugFn debugFn;
static StatusFn streamFn, recordingFn, mixpanelFn;

typedef struct { int to, code; char data[PATH + 32]; } Event;
static Event queue[64];
static int qHead, qCount;

static struct { // the node engine (AudioEngine_*)
    int running, input, mic;
    double frameTime;
} E;

static struct { // the score player, its count-in and its metronome (NativeAudio*)
    int initialized, io, aaudio, pitchHqDefault, pitchHqStretch;
    char tempDir[PATH];
    int tracks, loaded; char paths[16][PATH]; double duration;
    float rate, latency, fileConcertPitch, playbackConcertPitch, volumes[16]; int pitchShift;
    int accompaniment, countInAudible;
    float loopStart, loopEnd; int loopState;
    float ciTempo, ciBeatDur, ciLoopDuration, ciLoopPre, ciInitialDuration, ciInitialPre; int ciBeatsPerMeasure, ciMeasures;
    char tick[PATH], tock[PATH];
    int state; double pos, ciElapsed, ciLength; int ciBeats, ciBeatsReported, triggerPending, countInEndPending;
    int mBeatsPerMeasure, mMeasures; float mBeatDur, mPre, mInitialPre; char mTick[PATH], mTock[PATH];
    int mEnabled, mRunning, mLoopsReported; double mElapsed, mStartPos;
} P = { .rate = 1, .volumes = {1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1}, .accompaniment = 1, .countInAudible = 1 };

static struct { char path[PATH]; int loaded, playing; double duration, pos; } S; // preview stream, seconds

static struct { // recorder and its preview, milliseconds; the take: the microphone's samples heard while recording
    int initialized, recording, micActive, previewing;
    float maxSeconds, backVolume, micVolume, latencyMs; double recordedMs, previewMs;
    int16_t *take; uint32_t takeCount, takeCap, takeRate;
} R = { .backVolume = 1, .micVolume = 1 };

static struct { float *s; uint32_t count, rate; uint64_t pos; double frac; } M = { .rate = 44100 }; // the microphone: its file's frames (mono) and the frames heard

typedef struct Node {
    int kind, connected, started;
    Detection det; Tuning tun; ScoreEvent *events; uint32_t eventCount; int eventPos, lastEvent, lastNote;
    float frequency;
    uint32_t providerId, sampleRate, channels, maxFrames; double lengthMs, preloadTime, posMs; uint64_t framesReceived;
    ConsumeFn consume; float *scratch; int playing;
    struct Node *next;
} Node;
static Node *nodes;

static void dbg(const char *fmt, ...) {
    if (!debugFn) return;
    char b[2 * PATH]; va_list ap; va_start(ap, fmt); vsnprintf(b, sizeof b, fmt, ap); va_end(ap);
    debugFn(b);
}

static void post(int to, int code, const char *fmt, ...) {
    Event *e = &queue[(qHead + qCount) % 64];
    if (qCount == 64) qHead = (qHead + 1) % 64; else qCount++;
    e->to = to; e->code = code;
    va_list ap; va_start(ap, fmt); vsnprintf(e->data, sizeof e->data, fmt, ap); va_end(ap);
}

static void copyPath(char *dst, const char *src) { snprintf(dst, PATH, "%s", src ? src : ""); }

static uint32_t le32(const unsigned char *p) { return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24; }

// Finds the data of a RIFF/WAVE file: fills fmt with its format chunk's first 16 bytes, leaves f at the data and returns its
// length; -1 if f holds no WAV data.
static long wavData(FILE *f, unsigned char fmt[16]) {
    unsigned char h[12], c[8];
    memset(fmt, 0, 16);
    if (fread(h, 1, 12, f) != 12 || memcmp(h, "RIFF", 4) || memcmp(h + 8, "WAVE", 4)) return -1;
    while (fread(c, 1, 8, f) == 8) {
        uint32_t len = le32(c + 4), skip = len + (len & 1);
        if (!memcmp(c, "data", 4)) return len;
        if (!memcmp(c, "fmt ", 4) && len >= 16 && fread(fmt, 1, 16, f) == 16) skip -= 16;
        fseek(f, skip, SEEK_CUR);
    }
    return -1;
}

// GETs an http URL (see the header) into a temporary file; NULL unless the answer is 200.
static FILE *fetch(const char *url) {
    const char *server = getenv("MELVOTRA_SERVER"), *authority = strstr(url, "://") + 3, *path = authority + strcspn(authority, "/?#");
    const char *to = server && *server ? server : url, *a = to + 7;
    if (strncmp(to, "http://", 7)) return NULL; // no TLS here
    char host[256], *colon, req[3 * PATH];
    snprintf(host, sizeof host, "%.*s", (int)strcspn(a, "/?#"), a);
    if ((colon = strrchr(host, ':'))) *colon = 0;
    struct addrinfo hints = { .ai_socktype = SOCK_STREAM }, *ai;
    if (getaddrinfo(host, colon ? colon + 1 : "80", &hints, &ai)) return NULL;
    int sock = socket(ai->ai_family, ai->ai_socktype, ai->ai_protocol);
    struct timeval timeout = { 20, 0 };
    setsockopt(sock, SOL_SOCKET, SO_RCVTIMEO, &timeout, sizeof timeout);
    if (sock >= 0 && connect(sock, ai->ai_addr, ai->ai_addrlen)) { close(sock); sock = -1; }
    freeaddrinfo(ai);
    if (sock < 0) return NULL;
    int len = snprintf(req, sizeof req, "GET %s%.*s HTTP/1.1\r\nHost: %.*s\r\nX-Original-Host: %.*s\r\nConnection: close\r\n\r\n",
                       *path == '/' ? "" : "/", (int)strcspn(path, "#"), path, (int)strcspn(a, "/?#"), a, (int)(path - authority), authority);
    char *buf = NULL, *body = NULL; size_t size = 0, cap = 0; ssize_t got = send(sock, req, len, 0) == len;
    while (got > 0) {
        if (size + 65537 > cap && !(buf = realloc(buf, cap = 2 * cap + 65537))) break;
        if ((got = recv(sock, buf + size, cap - size - 1, 0)) > 0) size += got;
    }
    close(sock);
    FILE *f = NULL;
    int status = 0;
    if (buf) { buf[size] = 0; body = strstr(buf, "\r\n\r\n"); sscanf(buf, "HTTP/%*s %d", &status); }
    if (body && status == 200 && (f = tmpfile())) { fwrite(body + 4, 1, size - (body + 4 - buf), f); rewind(f); }
    free(buf);
    return f;
}

// Seconds of audio in a file or at an http URL (see the header), or -1 if it cannot be had.
static double fileDuration(const char *path) {
    if (!path || !*path) return -1;
    if (strncmp(path, "file://", 7) == 0) path += 7;
    FILE *f = strstr(path, "://") ? fetch(path) : fopen(path, "rb");
    if (!f) return -1;
    fseek(f, 0, SEEK_END); long size = ftell(f); fseek(f, 0, SEEK_SET);
    unsigned char fmt[16];
    long len = wavData(f, fmt);
    double seconds = len >= 0 && le32(fmt + 8) ? (double)len / le32(fmt + 8) : size * 8.0 / 128000.0;
    fclose(f);
    return seconds;
}

// The microphone (see the header), opened when the input is enabled.
static void micOpen(void) {
    free(M.s); M.s = NULL; M.count = 0; M.rate = 44100; M.pos = 0; M.frac = 0;
    const char *path = getenv("MELVOTRA_MICROPHONE");
    FILE *f = path && *path && strcmp(path, "denied") ? fopen(path, "rb") : NULL;
    unsigned char fmt[16] = {0}, *raw = NULL;
    long len = f ? wavData(f, fmt) : -1;
    uint32_t channels = fmt[2] | fmt[3] << 8, frames = len > 0 && channels ? len / (2 * channels) : 0;
    if (frames && fmt[0] == 1 && fmt[14] == 16 && (raw = malloc(len)) && (M.s = malloc(frames * sizeof *M.s))) {
        frames = fread(raw, 1, len, f) / (2 * channels);
        for (uint32_t i = 0; i < frames; i++) {
            float sum = 0;
            for (uint32_t c = 0; c < channels; c++) sum += (int16_t)(raw[2 * (i * channels + c)] | raw[2 * (i * channels + c) + 1] << 8);
            M.s[i] = sum / channels / 32768;
        }
        M.count = frames; M.rate = le32(fmt + 4) ? le32(fmt + 4) : 44100;
        dbg("microphone hears %s: %u frames at %u Hz", path, M.count, M.rate);
    } else if (path && *path && strcmp(path, "denied")) dbg("microphone file %s is not a 16-bit PCM WAV file", path);
    free(raw);
    if (f) fclose(f);
}
static int micOn(void) { return E.input && E.mic == MIC_AUTHORIZED; }
static float micFrame(uint64_t k) { return micOn() && M.count ? M.s[k % M.count] : 0; }

// Adds the frames heard during dt to the take while recording.
static void advanceMic(double dt) {
    if (!micOn() && !R.recording) return;
    double frames = M.frac + dt * M.rate;
    uint64_t n = (uint64_t)frames;
    M.frac = frames - n;
    for (uint64_t i = 0; i < n && R.recording; i++) {
        if (R.takeCount == R.takeCap && !(R.take = realloc(R.take, (R.takeCap = 2 * R.takeCap + 65536) * sizeof *R.take))) { R.takeCount = R.takeCap = 0; break; }
        R.take[R.takeCount++] = (int16_t)lrintf(fmaxf(-1, fminf(1, micFrame(M.pos + i))) * 32767);
    }
    M.pos += n;
}

// ---- time -------------------------------------------------------------------------------------------

static void startCountIn(double length) {
    P.ciElapsed = 0; P.ciLength = length > 0 ? length : 0; P.ciBeatsReported = 0;
    P.ciBeats = (P.ciBeatDur > 0 && P.ciLength > 0) ? (int)ceil(P.ciLength / P.ciBeatDur - 1e-4) : 0;
    if (P.ciLength > 0) P.state = PS_COUNTIN;
    else { P.state = PS_PLAYING; P.triggerPending = P.countInEndPending = 1; }
}

static void advancePlayer(double dt) {
    double rate = P.rate > 0 ? P.rate : 1;
    while (dt > 0 && P.state != PS_STOPPED) {
        if (P.state == PS_COUNTIN) {
            double left = P.ciLength - P.ciElapsed;
            if (dt < left) { P.ciElapsed += dt; return; }
            P.ciElapsed = P.ciLength; dt -= left;
            P.state = PS_PLAYING; P.triggerPending = P.countInEndPending = 1;
            continue;
        }
        double next = P.pos + dt * rate; dt = 0;
        if (P.loopState && P.loopEnd > P.loopStart && P.pos < P.loopEnd && next >= P.loopEnd) {
            dt = (next - P.loopEnd) / rate;
            P.pos = P.loopStart;
            if (P.loopState == 2) startCountIn(P.ciLoopDuration);
        } else if (P.loaded && next >= P.duration) {
            P.pos = P.duration; P.state = PS_STOPPED;
            dbg("end of audio file reached at %.3f s", P.duration);
        } else P.pos = next;
    }
}

static void advance(void) {
    static double last = -1;
    struct timespec ts; clock_gettime(CLOCK_MONOTONIC, &ts);
    double now = ts.tv_sec + ts.tv_nsec / 1e9, dt = last < 0 ? 0 : now - last;
    last = now;
    if (dt <= 0) return;
    advancePlayer(dt);
    advanceMic(dt);
    if (P.mRunning) P.mElapsed += dt;
    if (S.playing) {
        S.pos += dt;
        if (S.pos >= S.duration) { S.playing = 0; S.pos = 0; post(TO_STREAM, 5, "%s", S.path); }
    }
    if (R.recording) {
        R.recordedMs += dt * 1000;
        if (R.maxSeconds > 0 && R.recordedMs >= R.maxSeconds * 1000.0) {
            R.recordedMs = R.maxSeconds * 1000.0; R.recording = 0;
            post(TO_RECORDING, 12, "%.0f", R.recordedMs);
        }
    }
    if (R.previewing) {
        R.previewMs += dt * 1000;
        if (R.previewMs >= R.recordedMs) { R.previewing = 0; R.previewMs = 0; post(TO_RECORDING, 15, ""); }
    }
    if (E.running) {
        E.frameTime += dt;
        for (Node *n = nodes; n; n = n->next)
            if (n->kind == N_PLAYER && n->playing && n->connected) {
                n->posMs += dt * 1000;
                if (n->lengthMs > 0 && n->posMs >= n->lengthMs) { n->posMs = n->lengthMs; n->playing = 0; }
            }
    }
}

#define ENTER pthread_mutex_lock(&mu); advance()
#define LEAVE pthread_mutex_unlock(&mu)

// ---- debug and mixpanel -----------------------------------------------------------------------------

void SetDebugFunction(void *fp) { pthread_mutex_lock(&mu); debugFn = (DebugFn)fp; LEAVE; }
void SetMixpanelCallbackFunction(void *fp) { pthread_mutex_lock(&mu); mixpanelFn = (StatusFn)fp; LEAVE; }

// ---- score player -----------------------------------------------------------------------------------

void NativeAudioInitialize(const char *temporaryFolderPath, int enableAAudio) {
    ENTER;
    copyPath(P.tempDir, temporaryFolderPath); P.aaudio = enableAAudio != 0; P.initialized = 1;
    dbg("initialized, temporary folder %s", P.tempDir);
    post(TO_MIXPANEL, 0, "temporaryFolderPath=%s;enableAAudio=%d", P.tempDir, P.aaudio);
    LEAVE;
}
void NativeAudioSetPitchQualityBehaviour(int caseDefault, int caseTimeStretchingAndPitchShifting) {
    ENTER; P.pitchHqDefault = caseDefault != 0; P.pitchHqStretch = caseTimeStretchingAndPitchShifting != 0; LEAVE;
}

static void stopPlayer(void) { P.state = PS_STOPPED; P.mRunning = 0; P.triggerPending = P.countInEndPending = 0; }

static void loadTracks(const char *const *paths, int count) {
    stopPlayer(); P.tracks = 0; P.duration = 0; P.pos = 0;
    for (int i = 0; i < count; i++) {
        if (!paths[i] || !*paths[i]) continue;
        double d = fileDuration(paths[i]);
        if (d < 0) { dbg("cannot open audio file %s", paths[i]); continue; }
        copyPath(P.paths[P.tracks++], paths[i]);
        if (d > P.duration) P.duration = d;
    }
    P.loaded = P.tracks > 0;
    dbg("loaded %d track(s), duration %.3f s", P.tracks, P.duration);
}
void NativeAudioLoadSingleTrack(const char *path) { ENTER; loadTracks(&path, 1); LEAVE; }
void NativeAudioLoadMultiTrack(const char *p0, const char *p1, const char *p2, const char *p3, const char *p4, const char *p5,
                               const char *p6, const char *p7, const char *p8, const char *p9, const char *p10, const char *p11,
                               const char *p12, const char *p13, const char *p14, const char *p15) {
    const char *paths[16] = {p0, p1, p2, p3, p4, p5, p6, p7, p8, p9, p10, p11, p12, p13, p14, p15};
    ENTER; loadTracks(paths, 16); LEAVE;
}
void NativeAudioUnload(void) { ENTER; stopPlayer(); P.loaded = P.tracks = 0; P.duration = P.pos = 0; LEAVE; }

void NativeAudioResetIO(void) { ENTER; dbg("audio device reset"); LEAVE; }
void NativeAudioStartIO(void) { ENTER; P.io = 1; LEAVE; }
void NativeAudioStopIO(void) { ENTER; P.io = 0; stopPlayer(); LEAVE; }
void NativeAudioDestroyIO(void) { ENTER; P.io = 0; stopPlayer(); LEAVE; }

void NativeAudioSetRate(float rate) { ENTER; P.rate = rate; LEAVE; }
void NativeAudioSetPitchShift(int pitchShift) { ENTER; P.pitchShift = pitchShift; LEAVE; }
void NativeAudioSetAudioFileConcertPitch(float pitch) { ENTER; P.fileConcertPitch = pitch; LEAVE; }
void NativeAudioSetPlaybackConcertPitch(float pitch) { ENTER; P.playbackConcertPitch = pitch; LEAVE; }
void NativeAudioSetLatency(float latency) { ENTER; P.latency = latency; LEAVE; }
void NativeAudioSetLoop(float loopStartTime, float loopEndTime) { ENTER; P.loopStart = loopStartTime; P.loopEnd = loopEndTime; LEAVE; }
void NativeAudioChangeLoopState(int state) { ENTER; P.loopState = state; LEAVE; }
void NativeAudioSetVolumeOfTrack(int track, float volume) { ENTER; if (track >= 0 && track < 16) P.volumes[track] = volume; LEAVE; }
void NativeAudioUpdateState(int audioAccompanimentEnabled, int audioCountInEnabled) {
    ENTER; P.accompaniment = audioAccompanimentEnabled; P.countInAudible = audioCountInEnabled; LEAVE;
}
void NativeAudioSetTime(float time) {
    ENTER;
    P.pos = time < 0 ? 0 : (P.loaded && time > P.duration ? P.duration : time);
    P.mStartPos = P.pos;
    LEAVE;
}

void NativeAudioPlay(void) {
    ENTER;
    P.io = 1;
    if (P.state == PS_STOPPED) {
        if (P.loaded && P.pos >= P.duration) P.pos = 0;
        startCountIn(P.ciInitialDuration);
        dbg("play from %.3f s after a count-in of %.3f s", P.pos, P.ciLength);
    }
    LEAVE;
}
void NativeAudioPause(void) {
    ENTER;
    if (P.state != PS_STOPPED || P.mRunning) dbg("pause at %.3f s", P.pos);
    stopPlayer();
    LEAVE;
}

// Milliseconds the given audio time (seconds) is ahead of the playing audio (the cursor's lead); a count-in still running adds to it.
float NativeAudioSyncTime(float time) {
    ENTER;
    double pos = P.pos - (P.state == PS_COUNTIN ? (P.ciLength - P.ciElapsed) * (P.rate > 0 ? P.rate : 1) : 0);
    float r = (float)((time - pos) * 1000.0);
    LEAVE; return r;
}
float NativeAudioMetronomeSyncTime(float time) {
    ENTER;
    double period = P.mMeasures * P.mBeatsPerMeasure * P.mBeatDur;
    double t = P.mStartPos + (period > 0 ? fmod(P.mElapsed, period) : P.mElapsed);
    float r = (float)((time - t) * 1000.0);
    LEAVE; return r;
}

int NativeAudioPollTriggerEvent(void) { ENTER; int r = P.triggerPending; P.triggerPending = 0; LEAVE; return r; }
int NativeAudioPollCountInEnd(void) { ENTER; int r = P.countInEndPending; P.countInEndPending = 0; LEAVE; return r; }
int NativeAudioPollCountInBeat(void) {
    ENTER;
    int due = P.ciBeats, r = 0;
    if (P.state == PS_COUNTIN && P.ciBeats && P.ciElapsed / P.ciBeatDur + 1 < due) due = (int)(P.ciElapsed / P.ciBeatDur) + 1;
    if (P.ciBeatsReported < due) {
        int k = P.ciBeatsReported++, bpm = P.ciBeatsPerMeasure > 0 ? P.ciBeatsPerMeasure : 1;
        int measures = (P.ciBeats + bpm - 1) / bpm;
        r = k + 1;
        if (k % bpm == 0) r += (k / bpm == measures - 1) ? 2000000 : 1000000;
    }
    LEAVE; return r;
}

void NativeAudioSetCountInParameters(float tempo, int numberOfBeatsPerMeasure, float durationOfBeat, int numberOfMeasuresInCountInLoop,
                                     float countInDuration, float preMeasureTimeInBeats, float initialCountInDuration,
                                     float initialPreMeasureTimeInBeats, const char *tickPath, const char *tockPath) {
    ENTER;
    P.ciTempo = tempo; P.ciBeatsPerMeasure = numberOfBeatsPerMeasure; P.ciBeatDur = durationOfBeat; P.ciMeasures = numberOfMeasuresInCountInLoop;
    P.ciLoopDuration = countInDuration; P.ciLoopPre = preMeasureTimeInBeats;
    P.ciInitialDuration = initialCountInDuration; P.ciInitialPre = initialPreMeasureTimeInBeats;
    copyPath(P.tick, tickPath); copyPath(P.tock, tockPath);
    LEAVE;
}

void NativeAudioSetMetronomeParameters(int numberOfBeatsPerMeasure, float durationOfBeat, int numberOfMeasuresInMetronomeLoop,
                                       float preMeasureTimeInBeats, float initialPreMeasureTimeInBeats, const char *tickPath, const char *tockPath) {
    ENTER;
    P.mBeatsPerMeasure = numberOfBeatsPerMeasure; P.mBeatDur = durationOfBeat; P.mMeasures = numberOfMeasuresInMetronomeLoop;
    P.mPre = preMeasureTimeInBeats; P.mInitialPre = initialPreMeasureTimeInBeats;
    copyPath(P.mTick, tickPath); copyPath(P.mTock, tockPath);
    LEAVE;
}
void NativeAudioUpdateMetronomeParameters(float preMeasureTimeInBeats, float initialPreMeasureTimeInBeats) {
    ENTER; P.mPre = preMeasureTimeInBeats; P.mInitialPre = initialPreMeasureTimeInBeats; LEAVE;
}
void NativeAudioUpdateMetronomeDurationOfBeat(float durationOfBeat) { ENTER; P.mBeatDur = durationOfBeat; LEAVE; }
void NativeAudioToggleLoopingMetronome(int enabled) { ENTER; P.mEnabled = enabled != 0; if (!enabled) P.mRunning = 0; LEAVE; }
void NativeAudioStartMetronomePlayback(int intelligentStartPositionAndNotNextPossible, int initialAndNotLoopedStart) {
    (void)intelligentStartPositionAndNotNextPossible;
    ENTER;
    P.io = 1; P.mRunning = 1; P.mElapsed = 0; P.mLoopsReported = 0; P.triggerPending = 1;
    dbg("metronome playback from %.3f s (%s start)", P.mStartPos, initialAndNotLoopedStart ? "initial" : "looped");
    LEAVE;
}
int NativeAudioPollMetronomeLoopEnd(void) {
    ENTER;
    double period = P.mMeasures * P.mBeatsPerMeasure * P.mBeatDur;
    int r = 0;
    if (P.mRunning && period > 0 && (int)(P.mElapsed / period) > P.mLoopsReported) { P.mLoopsReported++; r = 1; }
    LEAVE; return r;
}

// ---- preview stream ---------------------------------------------------------------------------------

void NativeAudioStreamSetCallbackFunction(void *fp) { pthread_mutex_lock(&mu); streamFn = (StatusFn)fp; LEAVE; }
void NativeAudioStreamLoad(const char *path) {
    ENTER;
    if (S.playing) post(TO_STREAM, 4, "%s", S.path);
    copyPath(S.path, path); S.playing = 0; S.pos = 0;
    S.duration = fileDuration(path); S.loaded = S.duration >= 0;
    if (!S.loaded) S.duration = 0;
    post(TO_STREAM, S.loaded ? 1 : 2, "%s", S.path);
    LEAVE;
}
void NativeAudioStreamUnload(void) {
    ENTER;
    if (S.playing) post(TO_STREAM, 4, "%s", S.path);
    S.loaded = S.playing = 0; S.pos = S.duration = 0; S.path[0] = 0;
    LEAVE;
}
void NativeAudioStreamStart(void) {
    ENTER;
    if (S.loaded && !S.playing) { S.playing = 1; post(TO_STREAM, 3, "%s", S.path); }
    LEAVE;
}
void NativeAudioStreamStop(void) {
    ENTER;
    if (S.playing) post(TO_STREAM, 4, "%s", S.path);
    S.playing = 0; S.pos = 0;
    LEAVE;
}
float NativeAudioStreamGetDurationMs(void) { ENTER; float r = (float)(S.duration * 1000); LEAVE; return r; }
float NativeAudioStreamGetPositionMs(void) { ENTER; float r = (float)(S.pos * 1000); LEAVE; return r; }

// ---- recorder ---------------------------------------------------------------------------------------

void NativeAudioRecordingSetCallbackFunction(void *fp) { pthread_mutex_lock(&mu); recordingFn = (StatusFn)fp; LEAVE; }
void NativeAudioRecordingInitialize(float recordingLengthSeconds) {
    ENTER;
    R.initialized = 1; R.maxSeconds = recordingLengthSeconds; R.recording = R.previewing = 0; R.recordedMs = R.previewMs = 0;
    LEAVE;
}
void NativeAudioRecordingUnload(void) { ENTER; R.initialized = R.recording = R.previewing = 0; R.recordedMs = R.previewMs = 0; LEAVE; }
void NativeAudioRecordingStart(void) {
    ENTER;
    if (!R.recording) {
        R.recording = R.micActive = 1; R.recordedMs = R.previewMs = 0; R.previewing = 0; R.takeCount = 0; R.takeRate = M.rate;
        post(TO_RECORDING, 10, "");
    }
    LEAVE;
}
void NativeAudioRecordingStop(void) {
    ENTER;
    if (R.recording) { R.recording = 0; post(TO_RECORDING, 11, "%.0f", R.recordedMs); }
    LEAVE;
}
void NativeAudioRecordingDeactivateMicrophone(void) { ENTER; R.micActive = 0; LEAVE; }
void NativeAudioRecordingPreviewStart(void) {
    ENTER;
    if (!R.previewing && !R.recording && R.recordedMs > 0) {
        if (R.previewMs >= R.recordedMs) R.previewMs = 0;
        R.previewing = 1; post(TO_RECORDING, 13, "");
    }
    LEAVE;
}
void NativeAudioRecordingPreviewStop(void) {
    ENTER;
    if (R.previewing) { R.previewing = 0; post(TO_RECORDING, 14, ""); }
    LEAVE;
}
void NativeAudioRecordingSetPreviewPosition(float percent) {
    ENTER; R.previewMs = (percent < 0 ? 0 : percent > 1 ? 1 : percent) * R.recordedMs; LEAVE;
}
float NativeAudioRecordingGetPreviewPosition(void) {
    ENTER; float r = R.recordedMs > 0 ? (float)(R.previewMs / R.recordedMs) : 0; LEAVE; return r;
}
void NativeAudioRecordingSetBackingTrackVolume(float volume) { ENTER; R.backVolume = volume; LEAVE; }
void NativeAudioRecordingSetMicrophoneTrackVolume(float volume) { ENTER; R.micVolume = volume; LEAVE; }
void NativeAudioRecordingSetMicrophoneToBackingTrackLatencyMs(float latencyMs) { ENTER; R.latencyMs = latencyMs; LEAVE; }
float NativeAudioRecordingGetRecordingDurationMs(void) { ENTER; float r = (float)R.recordedMs; LEAVE; return r; }

// Writes the recording as a 16-bit mono WAV file as long as the recording: the take at the microphone's rate, times the
// microphone track's volume (the backing track is silent here), then silence for any time the take lacks.
void NativeAudioRecordingExportAudioFile(const char *audioFile) {
    ENTER;
    FILE *f = audioFile ? fopen(audioFile, "wb") : NULL;
    if (!f) { post(TO_RECORDING, 17, "%s", audioFile ? audioFile : ""); LEAVE; return; }
    uint32_t rate = R.takeRate ? R.takeRate : 44100, samples = (uint32_t)(R.recordedMs * rate / 1000), bytes = samples * 2;
    uint8_t h[44] = "RIFF____WAVEfmt ";
    uint32_t v[] = {36 + bytes, 16, 1 | 1 << 16, rate, rate * 2, 2 | 16 << 16};
    memcpy(h + 4, &v[0], 4); memcpy(h + 16, &v[1], 20); memcpy(h + 36, "data", 4); memcpy(h + 40, &bytes, 4);
    fwrite(h, 1, 44, f);
    int16_t block[4096];
    for (uint32_t i = 0; i < samples; i += 4096) {
        uint32_t n = samples - i < 4096 ? samples - i : 4096;
        for (uint32_t k = 0; k < n; k++) block[k] = i + k < R.takeCount ? (int16_t)lrintf(fmaxf(-32768, fminf(32767, R.take[i + k] * R.micVolume))) : 0;
        fwrite(block, 2, n, f);
    }
    int ok = fclose(f) == 0;
    post(TO_RECORDING, ok ? 16 : 17, "%s", audioFile);
    LEAVE;
}

// ---- node engine ------------------------------------------------------------------------------------

void AudioEngine_Start(void) { ENTER; if (!E.running) dbg("engine started"); E.running = 1; LEAVE; }
void AudioEngine_Stop(void) { ENTER; if (E.running) dbg("engine stopped"); E.running = 0; LEAVE; }
void AudioEngine_EnableInput(int enable) { ENTER; if (enable) micOpen(); E.input = enable != 0; LEAVE; }
double AudioEngine_GetFrameTime(void) { ENTER; double r = E.frameTime; LEAVE; return r; }

// Delivers the queued events on the calling (UI) thread.
void AudioEngine_UiTick(void) {
    ENTER;
    while (qCount) {
        Event e = queue[qHead]; qHead = (qHead + 1) % 64; qCount--;
        StatusFn fn = e.to == TO_STREAM ? streamFn : e.to == TO_RECORDING ? recordingFn : mixpanelFn;
        LEAVE;
        if (fn) fn(e.code, e.data);
        pthread_mutex_lock(&mu);
    }
    LEAVE;
}

void DevicePermissions_RequestMicrophoneCapture(void) {
    ENTER;
    const char *m = getenv("MELVOTRA_MICROPHONE"); // "denied" makes this stand-in refuse the microphone
    E.mic = (m && !strcmp(m, "denied")) ? MIC_DENIED : MIC_AUTHORIZED;
    LEAVE;
}
int DevicePermissions_GetMicrophoneCaptureStatus(void) { ENTER; int r = E.mic; LEAVE; return r; }

static Node *newNode(int kind) {
    Node *n = calloc(1, sizeof *n);
    n->kind = kind; n->next = nodes; nodes = n;
    return n;
}
static void destroyNode(Node *n) {
    for (Node **p = &nodes; *p; p = &(*p)->next)
        if (*p == n) { *p = n->next; free(n->events); free(n->scratch); free(n); return; }
}
static void setConnected(Node *n, int c) { ENTER; if (n) n->connected = c; LEAVE; }
static void setStarted(Node *n, int s) { ENTER; if (n) n->started = s; LEAVE; }
static int hears(const Node *n) { return n->started && n->connected && micOn(); }

// ---- tuner and note recognizer ----------------------------------------------------------------------

#define MAXN 16384 // the longest analysis window, in frames
#define NO_NOTE INT32_MIN
static double fre[2 * MAXN], fim[2 * MAXN], sq[MAXN + 1];

// In-place radix-2 FFT of n (a power of 2) complex values; the inverse is not scaled by 1/n.
static void fft(double *re, double *im, int n, int inverse) {
    for (int i = 1, j = 0; i < n; i++) {
        int bit = n >> 1;
        for (; j & bit; bit >>= 1) j ^= bit;
        j |= bit;
        if (i < j) { double t = re[i]; re[i] = re[j]; re[j] = t; t = im[i]; im[i] = im[j]; im[j] = t; }
    }
    for (int len = 2; len <= n; len <<= 1) {
        double a = (inverse ? 2 : -2) * M_PI / len, cr = cos(a), ci = sin(a);
        for (int i = 0; i < n; i += len) {
            double wr = 1, wi = 0;
            for (int p = i, q = i + len / 2; p < i + len / 2; p++, q++) {
                double xr = re[q] * wr - im[q] * wi, xi = re[q] * wi + im[q] * wr, t = wr * cr - wi * ci;
                re[q] = re[p] - xr; im[q] = im[p] - xi; re[p] += xr; im[p] += xi;
                wi = wr * ci + wi * cr; wr = t;
            }
        }
    }
}

static int perOctave(const Tuning *t) { return t->notesPerOctave && t->notesPerOctave <= 128 ? (int)t->notesPerOctave : 12; }
static double ratio(const Tuning *t, int pc) { double r = t->noteFrequencyRatios[pc]; return r > 0 ? r : pow(2, (double)pc / perOctave(t)); }

// A note number's label and octave ("A4"): note numbers count the tuning's notes from its reference note. Returns the pitch class.
static int noteName(const Tuning *t, int number, char out[16], int32_t *octave) {
    int npo = perOctave(t), r = number - t->referenceNoteNumber + (int)t->referencePitchClassNumber + npo * t->referenceOctaveNumber;
    int pc = (r % npo + npo) % npo;
    const char *l = t->noteLabels;
    for (int i = 0; i < pc && l; i++) if ((l = strchr(l, ','))) l++;
    *octave = (r - pc) / npo;
    snprintf(out, 16, "%.*s%d", l ? (int)strcspn(l, ",") : 0, l ? l : "", *octave);
    return pc;
}

// Analyses the input heard (see the header): fills the note found, if any, and returns the level in dB.
static float analyse(const Detection *d, const Tuning *t, Note *o) {
    double minF = d->minFrequency > 1 ? d->minFrequency : 20, maxF = d->maxFrequency > minF ? d->maxFrequency : 5000, sum = 0;
    uint32_t rate = M.rate, rmsN = rate / 25;
    for (uint32_t i = 1; i <= rmsN && i <= M.pos; i++) sum += (double)micFrame(M.pos - i) * micFrame(M.pos - i);
    float level = sum > 0 ? fmaxf(-120, (float)(10 * log10(sum / rmsN))) : -120;
    if (level < d->rmsThreshold) return level;
    // Normalised autocorrelation of the last n frames (through the FFT of the zero-padded window): fim[lag] in -1..1.
    int n = 1024, lo, hi, best = 0;
    while (n < MAXN && n < 2 * rate / minF) n *= 2;
    for (int i = 0; i < 2 * n; i++) {
        fre[i] = i < n && M.pos + i >= (uint64_t)n ? micFrame(M.pos + i - n) : 0; fim[i] = 0;
        if (i < n) sq[i + 1] = sq[i] + fre[i] * fre[i];
    }
    fft(fre, fim, 2 * n, 0);
    for (int i = 0; i < 2 * n; i++) { fre[i] = fre[i] * fre[i] + fim[i] * fim[i]; fim[i] = 0; }
    fft(fre, fim, 2 * n, 1);
    lo = rate / maxF > 2 ? (int)(rate / maxF) : 2; hi = rate / minF + 1 < n / 2 ? (int)(rate / minF) + 1 : n / 2;
    for (int k = lo - 1; k <= hi + 1; k++) { double e = sq[n - k] * (sq[n] - sq[k]); fim[k] = e > 0 ? fre[k] / (2.0 * n) / sqrt(e) : 0; }
    // The period: the first peak that comes near the highest one (a later one is a multiple of it).
    double top = 0;
    for (int k = lo; k <= hi; k++) if (fim[k] > top && fim[k] >= fim[k - 1] && fim[k] > fim[k + 1]) top = fim[k];
    for (int k = lo; k <= hi && !best; k++) if (fim[k] >= 0.9 * top && fim[k] >= fim[k - 1] && fim[k] > fim[k + 1]) best = k;
    if (!best || fim[best] < 1 - d->detectionThreshold) return level;
    double a = fim[best - 1], b = fim[best], c = fim[best + 1], den = a - 2 * b + c;
    double f = rate / (best + (den < 0 ? 0.5 * (a - c) / den : 0));
    if (f < minF || f > maxF) return level;
    // The nearest note of the tuning, from the reference octave's first note.
    int npo = perOctave(t), refPc = t->referencePitchClassNumber % npo, k0, number = 0;
    double base = t->referenceTuningFrequency / ratio(t, refPc), cents = 1e9;
    k0 = (int)floor(log2(f / base));
    for (int k = k0 - 1; k <= k0 + 1; k++)
        for (int pc = 0; pc < npo; pc++) {
            double nf = base * ratio(t, pc) * pow(2, k), dev = 1200 * log2(f / nf);
            if (fabs(dev) < fabs(cents)) { cents = dev; o->nearestNoteFrequency = nf; number = t->referenceNoteNumber + k * npo + pc - refPc; }
        }
    int32_t octave;
    o->noteDetected = 1; o->noteFrequency = f; o->nearestNoteNumber = number; o->deviationFromNearestNote = cents;
    o->nearestNotePitchClass = noteName(t, number, o->nearestNoteString, &octave);
    o->nearestNoteOctave = octave;
    noteName(t, number + t->transposition, o->nearestNoteStringTransposed, &octave);
    return level;
}

static Node *newAnalyser(int kind, const Detection *d, const Tuning *t) {
    Node *n = newNode(kind);
    n->det = *d; n->tun = *t; n->lastEvent = -1; n->lastNote = NO_NOTE;
    dbg("%s created: %.1f-%.1f Hz, reference %.2f Hz, %u notes per octave, transposition %d", kind == N_TUNER ? "tuner" : "note recognizer",
        d->minFrequency, d->maxFrequency, t->referenceTuningFrequency, t->notesPerOctave, t->transposition);
    return n;
}

void *MelvotraAudio_NoteRecognizer_Create(RecognizerConfig configuration) {
    ENTER; Node *n = newAnalyser(N_RECOGNIZER, &configuration.d, &configuration.t); LEAVE; return n;
}
void MelvotraAudio_NoteRecognizer_Destroy(void *handle) { pthread_mutex_lock(&mu); destroyNode(handle); LEAVE; }
void MelvotraAudio_NoteRecognizer_Connect(void *handle) { setConnected(handle, 1); }
void MelvotraAudio_NoteRecognizer_Disconnect(void *handle) { setConnected(handle, 0); }
void MelvotraAudio_NoteRecognizer_Start(void *handle) { setStarted(handle, 1); }
void MelvotraAudio_NoteRecognizer_Stop(void *handle) { setStarted(handle, 0); }
void MelvotraAudio_NoteRecognizer_SetScoreEventSequence(void *handle, ScoreEvent *events, uint32_t eventsCount) {
    ENTER;
    Node *n = handle;
    free(n->events);
    n->events = eventsCount ? malloc(eventsCount * sizeof *events) : NULL;
    if (eventsCount) memcpy(n->events, events, eventsCount * sizeof *events);
    n->eventCount = eventsCount; n->eventPos = 0; n->lastEvent = -1; n->lastNote = NO_NOTE;
    LEAVE;
}
// A note that starts (after silence or another note) on the current event's pitch moves the recognizer on to the next event.
int MelvotraAudio_NoteRecognizer_GetLastResult(void *handle, RecognizerResult *result, int *receivedInput, uint32_t *overflowCount) {
    ENTER;
    Node *n = handle;
    memset(result, 0, sizeof *result);
    result->timeStamp = E.frameTime;
    *receivedInput = hears(n); *overflowCount = 0;
    result->maxAmplitudeLevel = *receivedInput ? analyse(&n->det, &n->tun, &result->note) : -120;
    int note = result->note.noteDetected ? result->note.nearestNoteNumber + n->tun.transposition : NO_NOTE;
    if (note != NO_NOTE && note != n->lastNote && n->eventPos < (int)n->eventCount && n->events[n->eventPos].pitch == note) n->lastEvent = n->eventPos++;
    n->lastNote = note;
    result->eventIndex = n->lastEvent; result->newEventIndex = n->eventPos;
    int r = n->started && n->connected;
    LEAVE; return r;
}

void *MelvotraAudio_Tuner_Create(TunerConfig configuration) {
    ENTER; Node *n = newAnalyser(N_TUNER, &configuration.d, &configuration.t); LEAVE; return n;
}
void MelvotraAudio_Tuner_Destroy(void *handle) { pthread_mutex_lock(&mu); destroyNode(handle); LEAVE; }
void MelvotraAudio_Tuner_Connect(void *handle) { setConnected(handle, 1); }
void MelvotraAudio_Tuner_Disconnect(void *handle) { setConnected(handle, 0); }
void MelvotraAudio_Tuner_Start(void *handle) { setStarted(handle, 1); }
void MelvotraAudio_Tuner_Stop(void *handle) { setStarted(handle, 0); }
void MelvotraAudio_Tuner_SetReferenceTuningFrequency(void *handle, double referenceTuningFrequency) {
    ENTER; ((Node *)handle)->tun.referenceTuningFrequency = referenceTuningFrequency; LEAVE;
}
void MelvotraAudio_Tuner_GetLastResult(void *handle, TunerResult *result, int *receivedInput, uint32_t *overflowCount) {
    ENTER;
    Node *n = handle;
    memset(result, 0, sizeof *result);
    result->timeStamp = E.frameTime;
    *receivedInput = hears(n); *overflowCount = 0;
    result->maxAmplitudeLevel = *receivedInput ? analyse(&n->det, &n->tun, &result->note) : -120;
    LEAVE;
}

void *Tone_Create(float frequency) {
    ENTER; Node *n = newNode(N_TONE); n->frequency = frequency; dbg("tone of %.2f Hz created", frequency); LEAVE; return n;
}
void Tone_Connect(void *handle) { setConnected(handle, 1); }
void Tone_Disconnect(void *handle) { setConnected(handle, 0); }
void Tone_Destroy(void *handle) { pthread_mutex_lock(&mu); destroyNode(handle); LEAVE; }

void *SampleProviderPlayer_Create(uint32_t providerId, uint32_t sampleRate, uint32_t channelCount, uint32_t maxFrameCount,
                                  double length, void *consumeFrames, double preloadTime) {
    ENTER;
    Node *n = newNode(N_PLAYER);
    n->providerId = providerId; n->sampleRate = sampleRate; n->channels = channelCount; n->maxFrames = maxFrameCount;
    n->lengthMs = length * 1000; n->consume = (ConsumeFn)consumeFrames; n->preloadTime = preloadTime;
    n->scratch = calloc((size_t)maxFrameCount * (channelCount ? channelCount : 1) + 1, sizeof(float));
    LEAVE; return n;
}
void SampleProviderPlayer_Destroy(void *handle) { pthread_mutex_lock(&mu); destroyNode(handle); LEAVE; }
void SampleProviderPlayer_Connect(void *handle) { setConnected(handle, 1); }
void SampleProviderPlayer_Disconnect(void *handle) { setConnected(handle, 0); }
// Takes the provider's new frames into the player's buffer (they are dropped, as nothing is played).
void SampleProviderPlayer_SampleFramesAvailable(void *handle, uint32_t frameCount) {
    ENTER;
    Node *n = handle;
    if (n->consume) n->framesReceived += n->consume(n->providerId, n->scratch, frameCount < n->maxFrames ? frameCount : n->maxFrames);
    LEAVE;
}
void SampleProviderPlayer_Reset(void *handle) { ENTER; Node *n = handle; n->posMs = 0; n->framesReceived = 0; LEAVE; }
void SampleProviderPlayer_Play(void *handle) { ENTER; ((Node *)handle)->playing = 1; LEAVE; }
void SampleProviderPlayer_Pause(void *handle) { ENTER; ((Node *)handle)->playing = 0; LEAVE; }
double SampleProviderPlayer_GetPositionMs(void *handle) { ENTER; double r = ((Node *)handle)->posMs; LEAVE; return r; }
void SampleProviderPlayer_Seek(void *handle, double timeMs) {
    ENTER;
    Node *n = handle;
    n->posMs = timeMs < 0 ? 0 : (n->lengthMs > 0 && timeMs > n->lengthMs ? n->lengthMs : timeMs);
    LEAVE;
}
