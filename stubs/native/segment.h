/* Stand-in for the device: the shared-memory segment that lcp writes and the device library reads. */
#define SEGMENT "/lexip-device"
#define READINGS 8 /* Tx Ty Tz Rx Ry Rz foreground button1 */
