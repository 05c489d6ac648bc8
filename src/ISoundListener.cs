/*
 * Callback type that receives one QueuedSound and returns nothing.
 */
using QuateVia.sound;

public delegate void SoundListener(QueuedSound sound);
