/*
 * Stand-in for ZLG's ControlCAN.dll (built into libControlCAN.so beside the program): the VCI_
 * calls CANDataProc makes, acting as a card at device index 0 with two CAN channels on a bus that
 * hands each transmitted frame back to the same channel as received. Any other device index
 * fails to open. The acceptance mask CANDataProc sets lets every frame through.
 */
#include <pthread.h>
#include <string.h>
#include <time.h>

typedef struct {
    unsigned int AccCode, AccMask, Reserved;
    unsigned char Filter, Timing0, Timing1, Mode;
} VCI_INIT_CONFIG;

typedef struct {
    unsigned int ID, TimeStamp;
    unsigned char TimeFlag, SendType, RemoteFlag, ExternFlag, DataLen, Data[8], Reserved[3];
} VCI_CAN_OBJ;

#define CHANNELS 2
#define QUEUE 4096
#define FAIL ((unsigned int)-1)

static struct {
    int open;
    struct {
        int init, started;
        VCI_INIT_CONFIG config;
        VCI_CAN_OBJ queue[QUEUE];
        unsigned int head, count;
    } ch[CHANNELS];
} card;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static int channel_ok(unsigned int index, unsigned int can)
{
    return index == 0 && card.open && can < CHANNELS;
}

unsigned int VCI_OpenDevice(unsigned int type, unsigned int index, unsigned int reserved)
{
    if (index != 0) return 0;
    pthread_mutex_lock(&lock);
    card.open = 1;
    pthread_mutex_unlock(&lock);
    return 1;
}

unsigned int VCI_CloseDevice(unsigned int type, unsigned int index)
{
    if (index != 0 || !card.open) return 0;
    pthread_mutex_lock(&lock);
    memset(&card, 0, sizeof card);
    pthread_mutex_unlock(&lock);
    return 1;
}

unsigned int VCI_InitCAN(unsigned int type, unsigned int index, unsigned int can, VCI_INIT_CONFIG *config)
{
    if (!channel_ok(index, can) || !config) return 0;
    pthread_mutex_lock(&lock);
    card.ch[can].config = *config;
    card.ch[can].init = 1;
    card.ch[can].started = 0;
    card.ch[can].head = card.ch[can].count = 0;
    pthread_mutex_unlock(&lock);
    return 1;
}

unsigned int VCI_StartCAN(unsigned int type, unsigned int index, unsigned int can)
{
    if (!channel_ok(index, can) || !card.ch[can].init) return 0;
    card.ch[can].started = 1;
    return 1;
}

unsigned int VCI_GetReceiveNum(unsigned int type, unsigned int index, unsigned int can)
{
    if (!channel_ok(index, can) || !card.ch[can].started) return FAIL;
    return card.ch[can].count;
}

unsigned int VCI_Transmit(unsigned int type, unsigned int index, unsigned int can, VCI_CAN_OBJ *frames, unsigned int len)
{
    struct timespec now;
    unsigned int i;
    if (!channel_ok(index, can) || !card.ch[can].started || !frames) return 0;
    clock_gettime(CLOCK_MONOTONIC, &now);
    pthread_mutex_lock(&lock);
    for (i = 0; i < len && card.ch[can].count < QUEUE; i++) {
        VCI_CAN_OBJ *slot = &card.ch[can].queue[(card.ch[can].head + card.ch[can].count++) % QUEUE];
        *slot = frames[i];
        if (slot->DataLen > 8) slot->DataLen = 8;
        slot->TimeStamp = (unsigned int)(now.tv_sec * 10000 + now.tv_nsec / 100000);
        slot->TimeFlag = 1;
    }
    pthread_mutex_unlock(&lock);
    return i;
}

unsigned int VCI_Receive(unsigned int type, unsigned int index, unsigned int can, VCI_CAN_OBJ *frames, unsigned int len, int wait)
{
    unsigned int i;
    if (!channel_ok(index, can) || !card.ch[can].started) return FAIL;
    pthread_mutex_lock(&lock);
    for (i = 0; i < len && card.ch[can].count > 0; i++) {
        frames[i] = card.ch[can].queue[card.ch[can].head];
        card.ch[can].head = (card.ch[can].head + 1) % QUEUE;
        card.ch[can].count--;
    }
    pthread_mutex_unlock(&lock);
    return i;
}
