// Stand-in for MelvotraAudio, the product's native audio library (the Windows build's MelvotraAudio.dll): real state, no sound.
//
// Clock: every entry point first advances all state by the CLOCK_MONOTONIC time elapsed since the previous call.
// Durations: a RIFF/WAVE file gives data bytes / byte rate; any other file is taken as 128 kbit/s (size * 8 / 128000 s);
// an http(s) URL is not fetched and counts as a 30 s preview; a missing file fails to load.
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
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

typedef void (*DebugFn)(const char *);
typedef void (*StatusFn)(int, const char *);
typedef uint32_t (*ConsumeFn)(uint32_t providerId, float *interleavedFrames, uint32_t frameCount);

#pragma pack(push, 1)
typedef struct { // Melvotra.Audio.NoteRecognizer.Configuration
    double minFrequency, maxFrequency;
    float detectionThreshold; uint32_t frequencyDetectionAlgorithm, periodicityAnalysisType;
    double periodicitiesFilterHalfDecayTime;
    uint32_t smoothingFilterType, smoothingFilterLength;
    float rmsThreshold; uint32_t rmsHistoryLength; float rmsDropForNoteSplit;
    uint8_t useDynamicRmsDropNoteSplits, enablePeakBackTracking;
    double peakStrengthSimilarityFactor, hpFilterCutoffFrequency;
    uint32_t hpFilterOrder, notesPerOctave;
    double referenceTuningFrequency;
    uint32_t referencePitchClassNumber; int32_t referenceOctaveNumber, referenceNoteNumber;
    char noteLabels[2048]; double noteFrequencyRatios[128]; int32_t transposition;
} RecognizerConfig;
typedef struct { // Melvotra.Audio.Tuner.Configuration
    double minFrequency, maxFrequency;
    float detectionThreshold; uint32_t frequencyDetectionAlgorithm, periodicityAnalysisType;
    double periodicitiesFilterHalfDecayTime;
    uint32_t smoothingFilterType, smoothingFilterLength;
    float rmsThreshold; uint32_t rmsHistoryLength; float rmsDropForNoteSplit;
    uint32_t notesPerOctave; double referenceTuningFrequency;
    uint32_t referencePitchClassNumber; int32_t referenceOctaveNumber, referenceNoteNumber;
    char noteLabels[2048]; double noteFrequencyRatios[128]; int32_t transposition;
} TunerConfig;
typedef struct { // Melvotra.Audio.NoteRecognizer.AnalysisResult
    double timeStamp; float maxAmplitudeLevel; int32_t eventIndex, newEventIndex; uint8_t noteDetected;
    double noteFrequency; uint32_t nearestNotePitchClass; int32_t nearestNoteOctave, nearestNoteNumber;
    double deviationFromNearestNote, nearestNoteFrequency; char nearestNoteString[16], nearestNoteStringTransposed[16];
} RecognizerResult;
typedef struct { // Melvotra.Audio.Tuner.AnalysisResultInternal
    double timeStamp; float maxAmplitudeLevel; uint8_t noteDetected;
    double noteFrequency; uint32_t nearestNotePitchClass; int32_t nearestNoteOctave, nearestNoteNumber;
    double deviationFromNearestNote, nearestNoteFrequency; char nearestNoteString[16], nearestNoteStringTransposed[16];
} TunerResult;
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

static struct { // recorder and its preview, milliseconds
    int initialized, recording, micActive, previewing;
    float maxSeconds, backVolume, micVolume, latencyMs; double recordedMs, previewMs;
} R = { .backVolume = 1, .micVolume = 1 };

typedef struct Node {
    int kind, connected, started;
    RecognizerConfig rc; ScoreEvent *events; uint32_t eventCount; int eventPos;
    TunerConfig tc;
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

// Seconds of audio in a file (see the header), or -1 if it cannot be opened.
static double fileDuration(const char *path) {
    if (!path || !*path) return -1;
    if (strncmp(path, "file://", 7) == 0) path += 7;
    else if (strstr(path, "://")) return 30;
    FILE *f = fopen(path, "rb");
    if (!f) return -1;
    fseek(f, 0, SEEK_END); long size = ftell(f); fseek(f, 0, SEEK_SET);
    double seconds = size * 8.0 / 128000.0;
    unsigned char h[12], c[8], fmt[16];
    if (fread(h, 1, 12, f) == 12 && !memcmp(h, "RIFF", 4) && !memcmp(h + 8, "WAVE", 4)) {
        uint32_t byteRate = 0;
        while (fread(c, 1, 8, f) == 8) {
            uint32_t len = c[4] | c[5] << 8 | c[6] << 16 | (uint32_t)c[7] << 24;
            if (!memcmp(c, "fmt ", 4) && len >= 16 && fread(fmt, 1, 16, f) == 16) {
                byteRate = fmt[8] | fmt[9] << 8 | fmt[10] << 16 | (uint32_t)fmt[11] << 24;
                len -= 16;
            } else if (!memcmp(c, "data", 4)) {
                if (byteRate) seconds = (double)len / byteRate;
                break;
            }
            fseek(f, len + (len & 1), SEEK_CUR);
        }
    }
    fclose(f);
    return seconds;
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

// Milliseconds the playing audio is ahead of the given audio time (seconds); a count-in still running counts as lead.
float NativeAudioSyncTime(float time) {
    ENTER;
    double pos = P.pos - (P.state == PS_COUNTIN ? (P.ciLength - P.ciElapsed) * (P.rate > 0 ? P.rate : 1) : 0);
    float r = (float)((pos - time) * 1000.0);
    LEAVE; return r;
}
float NativeAudioMetronomeSyncTime(float time) {
    ENTER;
    double period = P.mMeasures * P.mBeatsPerMeasure * P.mBeatDur;
    double t = P.mStartPos + (period > 0 ? fmod(P.mElapsed, period) : P.mElapsed);
    float r = (float)((t - time) * 1000.0);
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
    if (!R.recording) { R.recording = R.micActive = 1; R.recordedMs = R.previewMs = 0; R.previewing = 0; post(TO_RECORDING, 10, ""); }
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

// Writes the recording as a 44.1 kHz 16-bit mono WAV file of silence as long as the recording.
void NativeAudioRecordingExportAudioFile(const char *audioFile) {
    ENTER;
    FILE *f = audioFile ? fopen(audioFile, "wb") : NULL;
    if (!f) { post(TO_RECORDING, 17, "%s", audioFile ? audioFile : ""); LEAVE; return; }
    uint32_t rate = 44100, samples = (uint32_t)(R.recordedMs * rate / 1000), bytes = samples * 2;
    uint8_t h[44] = "RIFF____WAVEfmt ";
    uint32_t v[] = {36 + bytes, 16, 1 | 1 << 16, rate, rate * 2, 2 | 16 << 16};
    memcpy(h + 4, &v[0], 4); memcpy(h + 16, &v[1], 20); memcpy(h + 36, "data", 4); memcpy(h + 40, &bytes, 4);
    fwrite(h, 1, 44, f);
    static const char zero[4096];
    for (uint32_t left = bytes; left; ) { uint32_t n = left < sizeof zero ? left : sizeof zero; fwrite(zero, 1, n, f); left -= n; }
    int ok = fclose(f) == 0;
    post(TO_RECORDING, ok ? 16 : 17, "%s", audioFile);
    LEAVE;
}

// ---- node engine ------------------------------------------------------------------------------------

void AudioEngine_Start(void) { ENTER; if (!E.running) dbg("engine started"); E.running = 1; LEAVE; }
void AudioEngine_Stop(void) { ENTER; if (E.running) dbg("engine stopped"); E.running = 0; LEAVE; }
void AudioEngine_EnableInput(int enable) { ENTER; E.input = enable != 0; LEAVE; }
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
static int hears(const Node *n) { return n->started && n->connected && E.running && E.input; }

void *MelvotraAudio_NoteRecognizer_Create(RecognizerConfig configuration) {
    ENTER;
    Node *n = newNode(N_RECOGNIZER); n->rc = configuration;
    dbg("note recognizer created: %.1f-%.1f Hz, reference %.2f Hz, %u notes per octave, transposition %d",
        configuration.minFrequency, configuration.maxFrequency, configuration.referenceTuningFrequency,
        configuration.notesPerOctave, configuration.transposition);
    LEAVE; return n;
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
    n->eventCount = eventsCount; n->eventPos = 0;
    LEAVE;
}
// No pitch is ever detected: the recognizer waits at its current score event.
int MelvotraAudio_NoteRecognizer_GetLastResult(void *handle, RecognizerResult *result, int *receivedInput, uint32_t *overflowCount) {
    ENTER;
    Node *n = handle;
    memset(result, 0, sizeof *result);
    result->timeStamp = E.frameTime;
    result->eventIndex = result->newEventIndex = n->eventPos;
    *receivedInput = hears(n); *overflowCount = 0;
    int r = n->started && n->connected;
    LEAVE; return r;
}

void *MelvotraAudio_Tuner_Create(TunerConfig configuration) {
    ENTER;
    Node *n = newNode(N_TUNER); n->tc = configuration;
    dbg("tuner created: %.1f-%.1f Hz, reference %.2f Hz, %u notes per octave, transposition %d",
        configuration.minFrequency, configuration.maxFrequency, configuration.referenceTuningFrequency,
        configuration.notesPerOctave, configuration.transposition);
    LEAVE; return n;
}
void MelvotraAudio_Tuner_Destroy(void *handle) { pthread_mutex_lock(&mu); destroyNode(handle); LEAVE; }
void MelvotraAudio_Tuner_Connect(void *handle) { setConnected(handle, 1); }
void MelvotraAudio_Tuner_Disconnect(void *handle) { setConnected(handle, 0); }
void MelvotraAudio_Tuner_Start(void *handle) { setStarted(handle, 1); }
void MelvotraAudio_Tuner_Stop(void *handle) { setStarted(handle, 0); }
void MelvotraAudio_Tuner_SetReferenceTuningFrequency(void *handle, double referenceTuningFrequency) {
    ENTER; ((Node *)handle)->tc.referenceTuningFrequency = referenceTuningFrequency; LEAVE;
}
void MelvotraAudio_Tuner_GetLastResult(void *handle, TunerResult *result, int *receivedInput, uint32_t *overflowCount) {
    ENTER;
    memset(result, 0, sizeof *result);
    result->timeStamp = E.frameTime;
    *receivedInput = hears(handle); *overflowCount = 0;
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
