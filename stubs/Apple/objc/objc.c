/* Stands in for the Objective-C runtime library (/usr/lib/libobjc.dylib) on x86-64 Linux: objc_msgSend hands every
   message, with the argument registers as the caller left them, to the managed runtime of stubs/Apple
   (ObjCRuntime.Messaging), which runs the method the receiver's class exports for the selector. A message to nil or to an
   object the managed runtime does not know answers 0, as a message to nil does. class_replaceMethod records a method the
   program puts on a class. (Methods run without the runtime's lock: the program calls these from its main thread.) */
#include <stdint.h>

typedef struct
{
    int64_t gp[6];      /* rdi rsi rdx rcx r8 r9 */
    double xmm[8];      /* xmm0..xmm7 */
    int64_t *stack;     /* the arguments passed on the stack */
    int64_t ret_gp[2];  /* rax rdx */
    double ret_xmm[2];  /* xmm0 xmm1 */
} objc_frame;

static void (*dispatch_)(objc_frame *);

/* Methods that the program put on classes with class_replaceMethod (the Dock's reopen handler on the app delegate's class). */
typedef struct
{
    intptr_t cls;
    intptr_t sel;
    intptr_t imp;
} objc_method;

static objc_method methods_[64];
static int method_count_;

__attribute__((visibility("default"))) intptr_t class_replaceMethod(intptr_t cls, intptr_t sel, intptr_t imp, const char *types)
{
    for (int i = 0; i < method_count_; i++)
    {
        if (methods_[i].cls == cls && methods_[i].sel == sel)
        {
            intptr_t previous = methods_[i].imp;
            methods_[i].imp = imp;
            return previous;
        }
    }
    if (method_count_ < 64)
        methods_[method_count_++] = (objc_method){cls, sel, imp};
    return 0;
}

/* The implementation a class has for a selector, or 0 (the host calls it when the user clicks the Dock icon). */
__attribute__((visibility("default"))) intptr_t objc_stub_get_method(intptr_t cls, intptr_t sel)
{
    for (int i = 0; i < method_count_; i++)
    {
        if (methods_[i].cls == cls && methods_[i].sel == sel)
            return methods_[i].imp;
    }
    return 0;
}

__attribute__((visibility("default"))) void objc_stub_set_dispatch(void (*dispatch)(objc_frame *))
{
    dispatch_ = dispatch;
}

__attribute__((visibility("hidden"), used)) void objc_stub_dispatch(objc_frame *frame)
{
    if (dispatch_)
        dispatch_(frame);
}

__asm__(
    ".text\n"
    ".globl objc_msgSend\n"
    ".type objc_msgSend,@function\n"
    "objc_msgSend:\n"
    "  push %rbp\n"
    "  mov %rsp, %rbp\n"
    "  sub $160, %rsp\n"
    "  mov %rdi, 0(%rsp)\n"
    "  mov %rsi, 8(%rsp)\n"
    "  mov %rdx, 16(%rsp)\n"
    "  mov %rcx, 24(%rsp)\n"
    "  mov %r8, 32(%rsp)\n"
    "  mov %r9, 40(%rsp)\n"
    "  movsd %xmm0, 48(%rsp)\n"
    "  movsd %xmm1, 56(%rsp)\n"
    "  movsd %xmm2, 64(%rsp)\n"
    "  movsd %xmm3, 72(%rsp)\n"
    "  movsd %xmm4, 80(%rsp)\n"
    "  movsd %xmm5, 88(%rsp)\n"
    "  movsd %xmm6, 96(%rsp)\n"
    "  movsd %xmm7, 104(%rsp)\n"
    "  lea 16(%rbp), %rax\n"
    "  mov %rax, 112(%rsp)\n"
    "  xor %eax, %eax\n"
    "  mov %rax, 120(%rsp)\n"
    "  mov %rax, 128(%rsp)\n"
    "  mov %rax, 136(%rsp)\n"
    "  mov %rax, 144(%rsp)\n"
    "  mov %rsp, %rdi\n"
    "  call objc_stub_dispatch\n"
    "  mov 120(%rsp), %rax\n"
    "  mov 128(%rsp), %rdx\n"
    "  movsd 136(%rsp), %xmm0\n"
    "  movsd 144(%rsp), %xmm1\n"
    "  leave\n"
    "  ret\n"
    ".size objc_msgSend, .-objc_msgSend\n");
