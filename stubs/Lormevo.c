/* Stand-in for the vendor's Lormevo.dll and the cell tracker device behind it.
   Text sent to the tracker comes back as a received record; text sent to the
   upper system is appended as a line to Lormevo_upper.txt. */
#include <stdio.h>
#include <string.h>

/* Layout of BinaryTypeStructLormevo */
typedef struct {
    char cellId[10];
    int count;
    unsigned char test[170];
    unsigned int uintTest[4];
} Record;

typedef void (*Callback)(void *p, int nbyteSize);

#define QUEUE_SIZE 16
static Record queue[QUEUE_SIZE];
static int isOpen, queueMode, count, head, queued;
static Callback callback;

int LV_Open(int mode, Callback cb) {
    isOpen = 1;
    queueMode = mode == 0;
    callback = cb;
    head = queued = 0;
    return 1;
}

void LV_Close(void) { isOpen = 0; }

int LV_IsConnected(void) { return isOpen; }

int LV_Read(unsigned char *data, int nbyteSize) {
    if(!isOpen || !queued || nbyteSize < (int)sizeof(Record)) return 0;
    memcpy(data, &queue[head], sizeof(Record));
    head = (head + 1) % QUEUE_SIZE;
    queued--;
    return sizeof(Record);
}

int LV_Send(const char *data, int toUpper) {
    if(!isOpen) return 0;
    if(toUpper) {
        FILE *f = fopen("Lormevo_upper.txt", "a");
        if(!f) return 0;
        fprintf(f, "%s\n", data);
        fclose(f);
        return 1;
    }
    Record r;
    memset(&r, 0, sizeof r);
    strncpy(r.cellId, data, sizeof r.cellId);
    r.count = ++count;
    if(!queueMode) {
        callback(&r, sizeof r);
        return 1;
    }
    if(queued == QUEUE_SIZE) return 0;
    queue[(head + queued++) % QUEUE_SIZE] = r;
    return 1;
}

int LV_SetIP(const char *ip) {
    if(!isOpen) return 0;
    printf("LV_SetIP %s\n", ip);
    fflush(stdout);
    return 1;
}
