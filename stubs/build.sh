#!/bin/sh
# Builds the native stand-ins (stubs/winmm, stubs/lame_enc) into the shared libraries Mono loads for
# "winmm.dll" and "lame_enc.dll": stubs/winmm/libwinmm.so and stubs/lame_enc/liblame_enc.so.
# Run the program and the tests with both folders on LD_LIBRARY_PATH. Needs gcc and libmp3lame-dev.
set -e
cd "$(dirname "$0")"
gcc -shared -fPIC -O2 -Wall -o winmm/libwinmm.so winmm/winmm.c -lpthread
gcc -shared -fPIC -O2 -Wall -o lame_enc/liblame_enc.so lame_enc/lame_enc.c -lmp3lame -lpthread
